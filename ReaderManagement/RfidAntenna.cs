/*
 * Holds an antenna number and two RSSI values. Clone copies the members shallowly, which for these
 * value types is a full copy. CompareTo orders antennas by number only, so equal numbers compare
 * as 0 whatever their RSSI; other must not be null.
 */
using System;

namespace ReaderManagement
{
    public class RfidAntenna : ICloneable, IComparable<RfidAntenna>
    {

        public int AntennaNumber { get; set; }

        public short RssiValue1 { get; set; }

        public short RssiValue2 { get; set; }

        #region Konstruktoren
        public RfidAntenna(int antennaNumber, short rssiValue1, short rssiValue2)
        {
            AntennaNumber = antennaNumber;
            RssiValue1 = rssiValue1;
            RssiValue2 = rssiValue2;
        }
        #endregion

        public object Clone()
        {
            return MemberwiseClone();
        }

        public int CompareTo(RfidAntenna other)
        {
            return this.AntennaNumber.CompareTo(other.AntennaNumber);
        }
    }
}
