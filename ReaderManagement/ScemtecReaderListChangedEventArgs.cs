/*
 * Pairs a ScemtecReader with the ReaderListAction applied to it; unlike the other argument types,
 * it does not derive from EventArgs, and both values are set once.
 */
using System;
using ReaderManagement;

namespace ReaderManagement
{
    public class ScemtecReaderListChangedEventArgs
    {

        #region Konstruktoren
        public ScemtecReaderListChangedEventArgs(ScemtecReader reader, ReaderListAction action)
        {
            Reader = reader;
            Action = action;
        }
        #endregion

        #region Properties
        public ScemtecReader Reader { get; private set; }

        public ReaderListAction Action { get; private set; }
        #endregion

    }
}
