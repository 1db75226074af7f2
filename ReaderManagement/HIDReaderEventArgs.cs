/*
 * Event data that carries a list of HIDReader objects; the constructor keeps the given list
 * reference, and only the class can reassign it.
 */
using System;
using System.Collections.Generic;

namespace ReaderManagement
{
    public class HIDReaderEventArgs : EventArgs
    {
        public HIDReaderEventArgs(List<HIDReader> readerList)
        {
            ReaderList = readerList;
        }

        public List<HIDReader> ReaderList { get; private set; }
    }
}
