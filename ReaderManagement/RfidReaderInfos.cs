using System;

namespace ReaderManagement
{
    /// <summary>
    /// What ATI tells about a reader; null where it was not told.
    /// </summary>
    public class RfidReaderInfos
    {
        #region Properties
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public string FirmwareBuild { get; set; }
        public string FirmwareDate { get; set; }
        #endregion
    }
}
