/*
 * Request argument types that derive from RequestEventArgs, one per device request: battery charge
 * state, device time, display text and indexed write-prepare entries. A caller fills the settable
 * properties. The nullable properties can stay null when no value was set.
 */
using System;

namespace ReaderManagement
{
    /// <summary>
    /// USB charge currents; any other value is sent as 100 mA.
    /// </summary>
    public enum BatteryCurrent
    {
        mA0100,
        mA0500,
        mA0900,
        mA1500
    }

    public class GetBatteryChargeStateEventArgs : RequestEventArgs
    {
        #region Properties
        public bool? ChargingEnabled { get; set; }
        public bool? IsCharging { get; set; }
        #endregion
    }

    public class GetDeviceTimeEventArgs : RequestEventArgs
    {
        #region Properties
        public DateTime? Time { get; set; }
        #endregion
    }

    public class WriteDisplayEventArgs : RequestEventArgs
    {
        #region Konstruktoren
        /// <summary>
        /// Content is given only here. Its setter is private, so the text can't change after
        /// construction.
        /// </summary>
        public WriteDisplayEventArgs(string content)
        {
            Content = content;
        }
        #endregion

        #region Properties
        public string Content { get; private set; }
        #endregion
    }

    public class SetWritePrepareEventArgs : RequestEventArgs
    {
        #region Properties
        public uint Index { get; set; }
        public string Content { get; set; }
        #endregion
    }

    public class GetWritePrepareEventArgs : RequestEventArgs
    {
        #region Properties
        public uint Index { get; set; }
        public string Content { get; set; }
        #endregion
    }

    /// <summary>
    /// Carries no data of its own; only the request type matters.
    /// </summary>
    public class ClearWritePrepareEventArgs : RequestEventArgs
    {
    }
}
