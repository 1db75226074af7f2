using System;

namespace ReaderManagement
{
    /// <summary>
    /// A text, such as an error message or the UID a failed request was for.
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        #region Konstruktoren
        public StringEventArgs(string msg)
        {
            Msg = msg;
        }
        #endregion

        #region Properties
        public string Msg { get; private set; }
        #endregion
    }

    /// <summary>
    /// A number read from the reader, such as a battery voltage or capacity.
    /// </summary>
    public class IntegerEventArgs : EventArgs
    {
        #region Konstruktoren
        public IntegerEventArgs(int value)
        {
            Value = value;
        }
        #endregion

        #region Properties
        public int Value { get; private set; }
        #endregion
    }

    /// <summary>
    /// Bytes received from a tag.
    /// </summary>
    public class ByteArrayEventArgs : EventArgs
    {
        #region Konstruktoren
        public ByteArrayEventArgs(byte[] data)
        {
            Data = data;
        }
        #endregion

        #region Properties
        public byte[] Data { get; private set; }
        #endregion
    }
}
