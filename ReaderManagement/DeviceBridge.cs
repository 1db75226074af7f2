using System;

namespace ReaderManagement
{
    /// <summary>
    /// A device bridge announced by the low-level service.
    /// </summary>
    public class DeviceBridge
    {
        #region Properties
        public string SerialNumber { get; set; }
        #endregion
    }
}
