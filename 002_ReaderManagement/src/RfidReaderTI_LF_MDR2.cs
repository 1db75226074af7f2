using System;

namespace ReaderManagement
{
    /// <summary>
    /// Declared here so the event args and handlers that name it compile; its members come with
    /// the Selretec, LF and HID reader work.
    /// </summary>
    public class RfidReaderTI_LF_MDR2
    {
    }
}
