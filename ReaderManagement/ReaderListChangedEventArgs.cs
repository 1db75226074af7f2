using System;

namespace ReaderManagement
{
    /// <summary>
    /// event argumnets for a changed reader list
    /// </summary>
    public class ReaderListChangedEventArgs
    {
        /// <summary>
        /// These fields are set once in the constructor and exposed only through getters, so an
        /// instance cannot change after creation.
        /// </summary>
        private string portName_;            // COM PORT NAME
        private ReaderListAction action_;    //REMOVED, ADDED
        private bool localReader_;

        /// <summary>
        /// create an instance of ReaderListChangedEventArgs
        /// </summary>
        /// <param name="_portName">port name</param>
        /// <param name="_action">reader list action</param>
        /// <param name="_localReader">local or remote</param>
        public ReaderListChangedEventArgs(string _portName, ReaderListAction _action, bool _localReader)
        {
            action_ = _action;
            // portName holds a COM port name for local readers or a host or IP name for remote
            // ones, as the localReader flag tells apart.
            portName_ = _portName;
            // True marks a local reader and false a remote one.
            localReader_ = _localReader;
        }


        /// <summary>
        /// port/ip name
        /// </summary>
        public string portName
        {
            get
            {
                return (portName_);
            }
        }

        /// <summary>
        /// reader added or removed
        /// </summary>
        public ReaderListAction action
        {
            get
            {
                return (action_);
            }
        }

        /// <summary>
        /// local or remote reader
        /// </summary>
        public bool localReader
        {
            get
            {
                return (localReader_);
            }
        }
    }

    /// <summary>
    /// event arguments for selretec based changed reader list
    /// </summary>
    public class SelretecReaderListChangedEventArgs
    {
        /// <summary>
        /// create an instance of SelretecReaderListChangedEventArgs
        /// </summary>
        /// <param name="reader">Selretec reader</param>
        /// <param name="action">reader list action</param>
        public SelretecReaderListChangedEventArgs(SelretecReader reader, ReaderListAction action)
        {
            // Reader is passed through without a null check, so handlers must allow for a null
            // reader.
            Reader = reader;
            // Action tells handlers whether Reader was added to or removed from the list.
            Action = action;
        }

        /// <summary>
        /// Selretec based reader interface
        /// </summary>
        public SelretecReader Reader { get; private set; }

        /// <summary>
        /// reader list action
        /// </summary>
        public ReaderListAction Action { get; private set; }

    }
}
