/*
 * Data for the tagChanged event: whether the tag was added, updated or removed, the tag's
 * "rrident" value, and the RfidTag built by NetworkManager.CreateTag; all three are set only by
 * the constructor.
 */
using System;
using ReaderManagement;

namespace ReaderManagement
{
    public class NetworkTagChangedEventArgs : EventArgs
    {

        #region Konstruktoren
        public NetworkTagChangedEventArgs(TagListAction action, String rrIdent, RfidTag tag)
        {
            RRIdent = rrIdent;
            Action = action;
            Tag = tag;
        }
        #endregion

        #region Properties
        public TagListAction Action { get; private set; }

        public RfidTag Tag { get; private set; }

        public String RRIdent { get; private set; }
        #endregion

    }
}
