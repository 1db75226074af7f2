/*
 * Event data for a finished scan: a reader count and whether the scan and the adding of readers
 * were automatic; all three values are set only in the constructor.
 */
using System;

namespace ReaderManagement
{
    public class ScanCompletedEventArgs : EventArgs
    {

        #region Konstruktoren
        public ScanCompletedEventArgs(int readerCount, bool automaticScan, bool automaticAdd)
        {
            ReaderCount = readerCount;
            AutomaticScan = automaticScan;
            AutomaticAdd = automaticAdd;
        }
        #endregion

        #region Properties
        public int ReaderCount { get; private set; }
        public bool AutomaticScan { get; private set; }
        public bool AutomaticAdd { get; private set; }
        #endregion

    }
}
