using System;

namespace ReaderManagement
{
    /// <summary>
    /// An LF sensor reader added to or removed from the list.
    /// </summary>
    public class LFReaderListChangedEventArgs : EventArgs
    {
        #region Konstruktoren
        public LFReaderListChangedEventArgs(ReaderListAction action, RfidReaderTI_LF_MDR2 reader)
        {
            this.action = action;
            this.reader = reader;
        }
        #endregion

        #region Properties
        public ReaderListAction action { get; private set; }
        public RfidReaderTI_LF_MDR2 reader { get; private set; }
        #endregion
    }
}
