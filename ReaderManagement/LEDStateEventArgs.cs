using System;

namespace ReaderManagement
{
    /// <summary>
    /// The LED state of one antenna (1-based).
    /// </summary>
    public class LEDStateSingleEventArgs : EventArgs
    {
        #region Konstruktoren
        public LEDStateSingleEventArgs(int antenna, short state)
        {
            Antenna = antenna;
            State = state;
        }
        #endregion

        #region Properties
        public int Antenna { get; private set; }
        public short State { get; private set; }
        #endregion
    }

    /// <summary>
    /// The LED states of all antennas, one digit per antenna.
    /// </summary>
    public class LEDStatesEventArgs : EventArgs
    {
        #region Konstruktoren
        public LEDStatesEventArgs(string states)
        {
            States = states;
        }
        #endregion

        #region Properties
        public string States { get; private set; }
        #endregion
    }

    /// <summary>
    /// What a SetLEDState request sends: antenna, state and how often to retry.
    /// </summary>
    public class GetSetLEDStateArgs
    {
        #region Konstruktoren
        public GetSetLEDStateArgs(int antenna, short state, short retries)
        {
            Antenna = antenna;
            State = state;
            Retries = retries;
        }
        #endregion

        #region Properties
        public int Antenna { get; private set; }
        public short State { get; private set; }
        public short Retries { get; private set; }
        #endregion
    }
}
