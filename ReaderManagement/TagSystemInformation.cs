using System;

namespace ReaderManagement
{
    /// <summary>
    /// The system information of the tag last scanned (AT+S): UID, DSFID, AFI, IC and the memory
    /// layout, BlockCount blocks of BlockSize bytes.
    /// </summary>
    public class TagSystemInformation
    {
        #region Properties
        public string Uid { get; set; }
        public string DataStorageFormatIdentifier { get; set; }
        public string ApplicationFieldIdentifier { get; set; }
        public string ManufacturerData { get; set; }
        public short BlockCount { get; set; }
        public short BlockSize { get; set; }
        #endregion
    }
}
