using System;

namespace ReaderManagement
{
    /// <summary>
    /// A Scemtec reader as ScemtecReaderListChangedEventArgs carries it; nothing is called on it.
    /// </summary>
    public class ScemtecReader
    {
    }
}
