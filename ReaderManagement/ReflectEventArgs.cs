using System;

namespace ReaderManagement
{
    /// <summary>
    /// The answer to a reflect request (or its error text) and the retries it took.
    /// </summary>
    public class ReflectEventArgs : EventArgs
    {
        #region Konstruktoren
        public ReflectEventArgs(string answer, int retries)
        {
            Answer = answer;
            Retries = retries;
        }
        #endregion

        #region Properties
        public string Answer { get; private set; }
        public int Retries { get; private set; }
        #endregion
    }
}
