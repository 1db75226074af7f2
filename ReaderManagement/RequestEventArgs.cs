/*
 * Event data that holds only a settable identifier object, null until it is assigned.
 */
using System;

namespace ReaderManagement
{
    public class RequestEventArgs : EventArgs
    {
        #region Properties
        public Object Identifier { get; set; }
        #endregion
    }
}
