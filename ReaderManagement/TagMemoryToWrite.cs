using System;

namespace ReaderManagement
{
    /// <summary>
    /// What a background memory write is handed: the new memory [block, byte], the request flag,
    /// and optionally which blocks to lock afterwards on which tag.
    /// </summary>
    public class TagMemoryToWrite
    {
        #region Konstruktoren
        public TagMemoryToWrite(byte[,] newTagMemory, bool requestFlag) : this(newTagMemory, requestFlag, null, null) { }

        public TagMemoryToWrite(byte[,] newTagMemory, bool requestFlag, bool[] blocksToLock, string uid)
        {
            NewTagMemory = newTagMemory;
            RequestFlag = requestFlag;
            BlocksToLock = blocksToLock;
            Uid = uid;
        }
        #endregion

        #region Properties
        public byte[,] NewTagMemory { get; private set; }
        public bool RequestFlag { get; private set; }
        public bool[] BlocksToLock { get; private set; }
        public string Uid { get; private set; }
        #endregion
    }
}
