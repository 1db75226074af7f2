using System;
using System.Collections.Generic;

namespace ReaderManagement
{
    /// <summary>
    /// A tag seen by a reader: its UID, the antennas that see it (sorted by number) and its memory
    /// as rows of bytes. The memory string is raw, one character per byte, as it arrives after
    /// "+DATA n:".
    /// </summary>
    public class RfidTag : ICloneable
    {

        private int temperature;

        #region Konstruktoren
        public RfidTag(string uid, RfidAntenna antenna, string tagMemory, int bytesPerAddress)
            : this(uid, antenna, tagMemory, bytesPerAddress, "", 0) { }

        public RfidTag(string uid, RfidAntenna antenna, string tagMemory, int bytesPerAddress, string type, int temperature)
        {
            Uid = uid;
            Type = type;
            this.temperature = temperature;
            AntennaList = new List<RfidAntenna>();
            if (antenna != null)
            {
                AntennaList.Add(antenna);
            }
            // The display uses this as the weight of an antenna whose RSSI sum is not positive.
            RssiResolution = 1;
            FirstSeen = DateTime.Now;
            LastUpdate = FirstSeen;
            TagMemory = ConvertToMemoryArray(tagMemory, bytesPerAddress);
        }
        #endregion

        #region Properties
        public string Uid { get; private set; }

        public string Type { get; private set; }

        public DateTime FirstSeen { get; private set; }

        public DateTime LastUpdate { get; private set; }

        /// <summary>
        /// [row, byte within the row]; null while no memory is known.
        /// </summary>
        public byte[,] TagMemory { get; set; }

        public List<RfidAntenna> AntennaList { get; private set; }

        public int RssiResolution { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Deep copy: the antennas and the memory are copied too.
        /// </summary>
        public object Clone()
        {
            RfidTag clone = (RfidTag)MemberwiseClone();
            clone.AntennaList = new List<RfidAntenna>();
            foreach (RfidAntenna antenna in AntennaList)
            {
                clone.AntennaList.Add((RfidAntenna)antenna.Clone());
            }
            if (TagMemory != null)
            {
                clone.TagMemory = (byte[,])TagMemory.Clone();
            }
            return clone;
        }

        /// <summary>
        /// Adds a new antenna, or takes the RSSI values of a known one. Returns false when the
        /// antenna is known with the same values, i.e. nothing changed.
        /// </summary>
        public bool AddAntenna(RfidAntenna antenna)
        {
            foreach (RfidAntenna known in AntennaList)
            {
                if (known.AntennaNumber == antenna.AntennaNumber)
                {
                    if (known.RssiValue1 == antenna.RssiValue1 && known.RssiValue2 == antenna.RssiValue2)
                    {
                        return false;
                    }
                    known.RssiValue1 = antenna.RssiValue1;
                    known.RssiValue2 = antenna.RssiValue2;
                    LastUpdate = DateTime.Now;
                    return true;
                }
            }
            AntennaList.Add(antenna);
            AntennaList.Sort();
            LastUpdate = DateTime.Now;
            return true;
        }

        public void RemoveAntenna(short antennaNumber)
        {
            if (AntennaList.RemoveAll(a => a.AntennaNumber == antennaNumber) > 0)
            {
                LastUpdate = DateTime.Now;
            }
        }

        /// <summary>
        /// Returns whether the temperature differed from the one known.
        /// </summary>
        public bool UpdateTemperature(int temperature)
        {
            if (this.temperature == temperature)
            {
                return false;
            }
            this.temperature = temperature;
            LastUpdate = DateTime.Now;
            return true;
        }

        public void SetTagMemory(string tagMemory, int bytesPerAddress)
        {
            TagMemory = ConvertToMemoryArray(tagMemory, bytesPerAddress);
            LastUpdate = DateTime.Now;
        }

        /// <summary>
        /// Splits a raw memory string (one character per byte) into rows of bytesPerAddress
        /// bytes; a short last row is filled with 0. "ABCDEF" by 4 gives {A,B,C,D},{E,F,0,0}.
        /// Null or empty memory, or no row size, gives null.
        /// </summary>
        public static byte[,] ConvertToMemoryArray(string tagMemory, int bytesPerAddress)
        {
            if (String.IsNullOrEmpty(tagMemory) || bytesPerAddress <= 0)
            {
                return null;
            }
            byte[,] memory = new byte[(tagMemory.Length + bytesPerAddress - 1) / bytesPerAddress, bytesPerAddress];
            for (int i = 0; i < tagMemory.Length; i++)
            {
                memory[i / bytesPerAddress, i % bytesPerAddress] = (byte)tagMemory[i];
            }
            return memory;
        }
        #endregion
    }
}
