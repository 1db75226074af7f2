/*
 * Bundles one request: the object to send, its RequestType, an optional parameter array, an
 * identifier and RequestEventArgs. The shorter constructors chain to the five-argument one,
 * passing null for each value they omit, so Parameters, Identifier and Arguments may be null. The
 * array is stored by reference, and the values can be set only in the constructor.
 */
using System;

namespace ReaderManagement
{
    public class Request
    {

        public Request(object toSend, RequestType type) : this(toSend, type, null, null, null) { }
        public Request(object toSend, RequestType type, object[] parameters) : this(toSend,  type, parameters, null, null) { }
        public Request(object toSend, RequestType type, object[] parameters, object identifier) : this(toSend,  type, parameters, identifier, null) { }
        public Request(object toSend, RequestType type, object[] parameters, object identifier, RequestEventArgs arguments)
        {
            ToSend = toSend;
            Type = type;
            Parameters = parameters;
            Identifier = identifier;
            Arguments = arguments;
        }

        #region Properties
        public object ToSend { get; private set; }
        public RequestType Type { get; private set; }
        public object[] Parameters { get; private set; }
        public object Identifier { get; private set;  }
        public RequestEventArgs Arguments { get; private set; }
        #endregion
    }
}
