using System;

namespace ReaderManagement
{
    public class TagChangedEventArgs : EventArgs
    {
        #region Konstruktoren
        public TagChangedEventArgs(TagListAction action, RfidTag tag)
        {
            Action = action;
            Tag = tag;
        }
        #endregion

        #region Properties
        public TagListAction Action { get; private set; }
        public RfidTag Tag { get; private set; }
        #endregion
    }

    /// <summary>
    /// Memory read from a tag: the raw string and the same bytes as rows.
    /// </summary>
    public class TagMemoryChangedEventArgs : EventArgs
    {
        #region Konstruktoren
        public TagMemoryChangedEventArgs(string uid, string memory, byte[,] memoryArray)
        {
            Uid = uid;
            Memory = memory;
            MemoryArray = memoryArray;
        }
        #endregion

        #region Properties
        public string Uid { get; private set; }
        public string Memory { get; private set; }
        public byte[,] MemoryArray { get; private set; }
        #endregion
    }

    /// <summary>
    /// One memory row read (Read true) or written (Read false).
    /// </summary>
    public class ReadWriteTagMemProgressEventArgs : EventArgs
    {
        #region Konstruktoren
        public ReadWriteTagMemProgressEventArgs(int row, bool read)
        {
            Row = row;
            Read = read;
        }
        #endregion

        #region Properties
        public int Row { get; private set; }
        public bool Read { get; private set; }
        #endregion
    }

    public class TagStateEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Content written to a tag at Position.
    /// </summary>
    public class MemoryContentArgs : RequestEventArgs
    {
        #region Properties
        public string Uid { get; set; }
        public int Position { get; set; }
        public byte[] Content { get; set; }
        #endregion
    }
}
