using System;
using System.Collections.Generic;

namespace ReaderManagement
{
    /// <summary>
    /// What the reader does with a new tag when its tag memory is full; the value is the mode
    /// number sent with AT+MEM_Mode.
    /// </summary>
    public enum WriteTagToMemoryMode
    {
        discard = 1,
        ringBuffer = 2
    }

    public class SetWriteTagToMemoryStateEventArgs : RequestEventArgs
    {
        #region Properties
        public bool Enable { get; set; }
        #endregion
    }

    public class GetWriteTagToMemoryStateEventArgs : RequestEventArgs
    {
        #region Properties
        /// <summary>
        /// null until the answer has been read.
        /// </summary>
        public bool? Enable { get; set; }
        #endregion
    }

    public class SetWriteTagToMemoryModeEventArgs : RequestEventArgs
    {
        #region Properties
        public WriteTagToMemoryMode Mode { get; set; }
        #endregion
    }

    public class GetWriteTagToMemoryModeEventArgs : RequestEventArgs
    {
        #region Properties
        public WriteTagToMemoryMode? Mode { get; set; }
        #endregion
    }

    public class ReadTagFromMemoryEventArgs : RequestEventArgs
    {
        #region Properties
        public uint Index { get; set; }
        public uint Count { get; set; }
        #endregion
    }

    /// <summary>
    /// One object is carried through every page of a paged read; Result gathers the entries.
    /// </summary>
    public class ReadAllTagsFromMemoryEventArgs : RequestEventArgs
    {
        #region Properties
        public uint BatchSize { get; set; }
        public uint CurrentIndex { get; set; }
        public uint LastBatchSize { get; set; }
        public List<string> Result { get; set; }
        public object Obj { get; set; }
        #endregion
    }

    public class GetReaderMemorySizeEventArgs : RequestEventArgs
    {
        #region Properties
        public int? InternalMemoryUsed { get; set; }
        public int? InternalMemoryTotal { get; set; }
        #endregion
    }
}
