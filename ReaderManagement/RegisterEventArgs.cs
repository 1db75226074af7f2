/*
 * Argument types for register reads and writes. Two result types are fixed through their
 * constructors: ReadRegisterEventArgs holds one byte and CFGRegEventArgs holds a byte array. Two
 * settable request types derive from RequestEventArgs and pair a register number with a value.
 */
using System;

namespace ReaderManagement
{
    /// <summary>
    /// A register (or config register) read and its content.
    /// </summary>
    public class ReadRegisterEventArgs : EventArgs
    {
        #region Konstruktoren
        public ReadRegisterEventArgs(bool success, byte register, byte content)
        {
            Success = success;
            Register = register;
            Content = content;
        }
        #endregion

        #region Properties
        public bool Success { get; private set; }
        public byte Register { get; private set; }
        public byte Content { get; private set; }
        #endregion
    }

    /// <summary>
    /// Answer to a config register read or write of a dual-antenna reader; Content holds the
    /// register's bytes.
    /// </summary>
    public class CFGRegEventArgs : EventArgs
    {
        #region Konstruktoren
        /// <summary>
        /// Content keeps the array passed in, not a copy, so later changes by the caller show
        /// through.
        /// </summary>
        public CFGRegEventArgs(bool success, byte regNbr, byte[] content)
        {
            Success = success;
            RegNbr = regNbr;
            Content = content;
        }
        #endregion

        #region Properties
        public bool Success { get; private set; }
        public byte RegNbr { get; private set; }
        public byte[] Content { get; private set; }
        #endregion
    }

    public class ReadConfigRegisterEventArgs : RequestEventArgs
    {
        #region Properties
        public byte Register { get; set; }
        /// <summary>
        /// A plain byte, so a value never set reads as 0, not null.
        /// </summary>
        public byte Value { get; set; }
        #endregion
    }

    public class WriteConfigRegisterEventArgs : RequestEventArgs
    {
        #region Properties
        public byte Register { get; set; }
        public byte Value { get; set; }
        #endregion
    }
}
