using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

namespace ReaderManagement
{
    /// <summary>
    /// Dual-antenna reader on a serial port. Exchange (lines end in "\r\n", numbers are two hex
    /// digits, requests are answered in the order sent):
    ///   ATI               -> a line naming the Selretec reader, then OK (the Manager's probe)
    ///   AT+CFG,rr?        -> "+CFG=rr,&lt;the 14 bytes of config register rr in 28 hex digits&gt;" or ERROR
    ///   AT+CFG,rr,bb=vv   -> sets byte bb of register rr to vv; answers like a read, with the new content
    ///   AT+RFRST          -> OK or ERROR; resets the RF controller, sent after every register set so
    ///                        that the controller takes the new settings
    /// Between the answers the reader reports "+TAG=&lt;uid&gt;,&lt;antenna&gt;" again and again while
    /// a tag is in an antenna's field, and "-TAG=&lt;uid&gt;,&lt;antenna&gt;" once when it has left.
    /// The power level is byte 2 of register 3, the count of output channels byte 1 of register 15.
    /// Hold-tag and demo modes are RfidReader's: hold-tag mode keeps the tags that leave the field,
    /// and in it StopDemo hides the tags and StartDemo shows them again.
    /// </summary>
    public class SelretecReader
    {
        #region fields
        private SynchronizationContext context;
        private SerialPort mySerialPort;

        /// <summary>
        /// Requests sent and not yet answered, oldest first; a request is sent and queued under this lock.
        /// </summary>
        private Queue<SelretecRequest> pendingRequests = new Queue<SelretecRequest>();

        private List<RfidTag> tagList = new List<RfidTag>();
        private bool demoMode;
        private bool showTags = true;
        private object demoModeLock = new object();
        #endregion

        #region constructors
        /// <summary>
        /// Opens the port (throws if it can't); reading starts with Start().
        /// </summary>
        public SelretecReader(string portName)
        {
            this.context = SynchronizationContext.Current ?? new SynchronizationContext();
            this.PortName = portName;
            this.mySerialPort = new SerialPort(portName, 115200);
            this.mySerialPort.NewLine = "\r\n";
            this.mySerialPort.Open();
        }

        /// <summary>
        /// Starts reading; the Manager calls it once the reader is announced, so the tags already in
        /// the field reach the listeners attached on that announcement.
        /// </summary>
        internal void Start()
        {
            new Thread(this.ReadAnswers) { IsBackground = true }.Start();
        }
        #endregion

        #region properties
        public string PortName { get; private set; }

        /// <summary>
        /// The name of the reader type it was found by.
        /// </summary>
        public string ReaderType { get; set; }

        public object objRef { get; set; }
        #endregion

        #region public methods
        public void CloseSerialPort()
        {
            try
            {
                this.mySerialPort.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The content arrives through getConfigRegisterAnswer.
        /// </summary>
        public void ReadConfigRegister(byte register)
        {
            this.Send(new SelretecRequest(SelretecRequestType.GetConfigRegister, register), "AT+CFG," + register.ToString("X2") + "?");
        }

        /// <summary>
        /// Power level 2..12; the new content of register 3 arrives through setConfigRegisterAnswer.
        /// </summary>
        public void SetPowerLevel(int level)
        {
            this.SetConfigRegister(3, 2, (byte)level);
        }

        /// <summary>
        /// Output channels 0..8; the new content of register 15 arrives through setConfigRegisterAnswer.
        /// </summary>
        public void SetOutputChannels(int channels)
        {
            this.SetConfigRegister(15, 1, (byte)channels);
        }

        /// <summary>
        /// Hold tag mode: tags stay in the list when the reader no longer sees them.
        /// </summary>
        public void StartHoldTagMode()
        {
            lock (this.tagList)
            {
                lock (this.demoModeLock)
                {
                    this.demoMode = true;
                    this.showTags = true;
                }
            }
        }

        public void StopHoldTagMode()
        {
            lock (this.tagList)
            {
                lock (this.demoModeLock)
                {
                    if (this.demoMode && !this.showTags)
                        this.RaiseForAllTags(TagListAction.TagAdded);
                    this.demoMode = false;
                    this.showTags = true;
                }
            }
        }

        /// <summary>
        /// Shows the held tags again; only in hold tag mode.
        /// </summary>
        public void StartDemo()
        {
            lock (this.tagList)
            {
                lock (this.demoModeLock)
                {
                    if (!this.demoMode)
                        return;
                    if (!this.showTags)
                        this.RaiseForAllTags(TagListAction.TagAdded);
                    this.showTags = true;
                }
            }
        }

        /// <summary>
        /// Hides the held tags; they stay in the list. Only in hold tag mode.
        /// </summary>
        public void StopDemo()
        {
            lock (this.tagList)
            {
                lock (this.demoModeLock)
                {
                    if (!this.demoMode)
                        return;
                    if (this.showTags)
                        this.RaiseForAllTags(TagListAction.TagRemoved);
                    this.showTags = false;
                }
            }
        }

        /// <summary>
        /// Drops every held tag.
        /// </summary>
        public void HoldTagModeRemoveAllTags()
        {
            lock (this.tagList)
            {
                lock (this.demoModeLock)
                {
                    this.RaiseForAllTags(TagListAction.TagRemoved);
                    this.tagList.Clear();
                }
            }
        }
        #endregion

        #region private methods
        private void SetConfigRegister(byte register, byte index, byte value)
        {
            this.Send(new SelretecRequest(SelretecRequestType.SetConfigRegister, register), "AT+CFG," + register.ToString("X2") + "," + index.ToString("X2") + "=" + value.ToString("X2"));
        }

        private void Send(SelretecRequest request, string command)
        {
            lock (this.pendingRequests)
            {
                try
                {
                    this.mySerialPort.Write(command + "\r\n");
                    this.pendingRequests.Enqueue(request);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Hands tag reports to the tag list and every other line to the oldest request waiting;
        /// runs until the port is closed.
        /// </summary>
        private void ReadAnswers()
        {
            try
            {
                while (true)
                {
                    string answer = this.mySerialPort.ReadLine().Trim();
                    // A line that can't be read is dropped; the next one is read as usual.
                    try
                    {
                        if (answer.StartsWith("+TAG=") || answer.StartsWith("-TAG="))
                        {
                            string uid = answer.Substring(5, answer.IndexOf(',') - 5);
                            short antenna = short.Parse(answer.Substring(answer.IndexOf(',') + 1));
                            if (answer[0] == '+')
                            {
                                this.AddRfidTag(uid, antenna);
                            }
                            else
                            {
                                this.RemoveRfidTagAntenna(uid, antenna);
                            }
                            continue;
                        }
                        SelretecRequest request;
                        lock (this.pendingRequests)
                        {
                            if (this.pendingRequests.Count == 0)
                            {
                                continue;
                            }
                            request = this.pendingRequests.Dequeue();
                        }
                        this.ParseAnswer(request, answer);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void ParseAnswer(SelretecRequest request, string answer)
        {
            switch (request.Type)
            {
                case SelretecRequestType.GetConfigRegister:
                    this.OnGetConfigRegisterAnswer(this.ParseConfigRegisterAnswer(request.Register, answer));
                    break;
                case SelretecRequestType.SetConfigRegister:
                    CFGRegEventArgs args = this.ParseConfigRegisterAnswer(request.Register, answer);
                    this.OnSetConfigRegisterAnswer(args);
                    if (args.Success)
                    {
                        this.Send(new SelretecRequest(SelretecRequestType.ResetRFController, 0), "AT+RFRST");
                    }
                    break;
                case SelretecRequestType.ResetRFController:
                    if (answer == "OK")
                    {
                        this.TriggerEventInContext(this.resetRFControllerOK);
                    }
                    else
                    {
                        this.TriggerEventInContext(this.resetRFControllerError);
                    }
                    break;
            }
        }

        /// <summary>
        /// "+CFG=rr,&lt;28 hex digits&gt;" for the register asked gives its content; anything else a failure.
        /// </summary>
        private CFGRegEventArgs ParseConfigRegisterAnswer(byte register, string answer)
        {
            string prefix = "+CFG=" + register.ToString("X2") + ",";
            if (answer.StartsWith(prefix) && answer.Length == prefix.Length + 28)
            {
                byte[] content = new byte[14];
                for (int i = 0; i < 14; i++)
                {
                    content[i] = byte.Parse(answer.Substring(prefix.Length + i * 2, 2), NumberStyles.HexNumber);
                }
                return new CFGRegEventArgs(true, register, content);
            }
            return new CFGRegEventArgs(false, register, null);
        }

        /// <summary>
        /// A new tag is added; a known one gets the antenna, silently.
        /// </summary>
        private void AddRfidTag(string uid, short antennaNumber)
        {
            lock (this.tagList)
            {
                RfidAntenna antenna = new RfidAntenna(antennaNumber, 0, 0);
                RfidTag tag = this.tagList.Find(t => t.Uid == uid);
                if (tag != null)
                {
                    tag.AddAntenna(antenna);
                    return;
                }
                tag = new RfidTag(uid, antenna, null, 0);
                this.tagList.Add(tag);
                this.OnTagChanged(new TagChangedEventArgs(TagListAction.TagAdded, tag.Clone() as RfidTag));
            }
        }

        /// <summary>
        /// A tag left without antennas is removed; hold-tag mode keeps every tag.
        /// </summary>
        private void RemoveRfidTagAntenna(string uid, short antennaNumber)
        {
            lock (this.tagList)
            {
                lock (this.demoModeLock)
                {
                    if (this.demoMode)
                    {
                        return;
                    }
                }
                RfidTag tag = this.tagList.Find(t => t.Uid == uid);
                if (tag == null)
                {
                    return;
                }
                tag.RemoveAntenna(antennaNumber);
                if (tag.AntennaList.Count == 0)
                {
                    this.tagList.Remove(tag);
                    this.OnTagChanged(new TagChangedEventArgs(TagListAction.TagRemoved, tag));
                }
            }
        }

        private void RaiseForAllTags(TagListAction action)
        {
            foreach (RfidTag tag in this.tagList)
            {
                RfidTag clone = tag.Clone() as RfidTag;
                this.context.Post(delegate(object innerArgs)
                {
                    if (this.tagChanged != null)
                    {
                        this.tagChanged(this, new TagChangedEventArgs(action, clone));
                    }
                }, null);
            }
        }
        #endregion

        #region events
        public event TagChangedEventHandler tagChanged;

        public event CFGRegEventHandler getConfigRegisterAnswer;

        public event CFGRegEventHandler setConfigRegisterAnswer;

        public event EventHandler resetRFControllerOK;

        public event EventHandler resetRFControllerError;

        /// <summary>
        /// Nothing is reported while hold-tag mode hides the tags (StopDemo).
        /// </summary>
        protected virtual void OnTagChanged(TagChangedEventArgs e)
        {
            lock (this.demoModeLock)
            {
                if (this.demoMode && !this.showTags)
                {
                    return;
                }
            }
            this.context.Post(delegate(object innerArgs)
            {
                if (this.tagChanged != null)
                {
                    this.tagChanged(this, e);
                }
            }, e);
        }

        protected virtual void OnGetConfigRegisterAnswer(CFGRegEventArgs e)
        {
            this.context.Post(delegate(object innerArgs)
            {
                if (this.getConfigRegisterAnswer != null)
                {
                    this.getConfigRegisterAnswer(this, e);
                }
            }, e);
        }

        protected virtual void OnSetConfigRegisterAnswer(CFGRegEventArgs e)
        {
            this.context.Post(delegate(object innerArgs)
            {
                if (this.setConfigRegisterAnswer != null)
                {
                    this.setConfigRegisterAnswer(this, e);
                }
            }, e);
        }

        private void TriggerEventInContext(EventHandler eventHandler)
        {
            this.context.Post(delegate(object innerArgs)
            {
                if (eventHandler != null)
                {
                    eventHandler(this, EventArgs.Empty);
                }
            }, null);
        }
        #endregion

        /// <summary>
        /// A request waiting for its answer.
        /// </summary>
        private class SelretecRequest
        {
            public SelretecRequest(SelretecRequestType type, byte register)
            {
                this.Type = type;
                this.Register = register;
            }

            public SelretecRequestType Type { get; private set; }

            public byte Register { get; private set; }
        }
    }
}
