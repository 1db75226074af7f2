using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HidSharp;
using HidSharp.Reports;

namespace ReaderManagement
{
    /// <summary>
    /// A reader in its keyboard-wedge mode (see RfidReader.SwitchModeToHID) on USB HID: a keyboard
    /// with feature reports, reached through HidSharp. Exchange, one feature report each way
    /// (report ID 0, then command, register, value; the rest zero):
    ///   get register: set [0, 1, register, 0], then get [0, 1, register, value]
    ///   set register: set [0, 2, register, value], then get [0, 2, register, value] to confirm
    ///   CDC mode:     set [0, 3, 0, 0]; the reader leaves HID mode and comes back as a serial reader
    /// Config registers 128..159 hold the keyboard output (command and argument pairs).
    /// </summary>
    public class HIDReader
    {
        #region fields
        private const uint KEYBOARDUSAGE = 0x00010006;
        private const byte GETREGISTER = 1;
        private const byte SETREGISTER = 2;
        private const byte CDCMODE = 3;

        private SynchronizationContext context;
        private HidDevice device;
        private string header;
        #endregion

        #region constructors
        private HIDReader(HidDevice device)
        {
            this.context = SynchronizationContext.Current ?? new SynchronizationContext();
            this.device = device;
            this.header = device.GetFriendlyName();
        }
        #endregion

        #region methods
        /// <summary>
        /// The keyboards with feature reports among the HID devices.
        /// </summary>
        internal static List<HIDReader> FindReaders()
        {
            List<HIDReader> readers = new List<HIDReader>();
            IEnumerable<HidDevice> devices;
            try
            {
                devices = DeviceList.Local.GetHidDevices().ToList();
            }
            catch (Exception)
            {
                // No HID access on this machine: no HID readers.
                return readers;
            }
            foreach (HidDevice device in devices)
            {
                try
                {
                    if (device.GetMaxFeatureReportLength() < 4)
                    {
                        continue;
                    }
                    foreach (DeviceItem item in device.GetReportDescriptor().DeviceItems)
                    {
                        if (item.Usages.ContainsValue(KEYBOARDUSAGE))
                        {
                            readers.Add(new HIDReader(device));
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return readers;
        }

        /// <summary>
        /// The register's content; 0 if it can't be read.
        /// </summary>
        public byte GetConfigRegister(byte register)
        {
            byte[] answer = this.Exchange(GETREGISTER, register, 0, true);
            return answer == null ? (byte)0 : answer[3];
        }

        public bool SetConfigRegister(byte register, byte value)
        {
            byte[] answer = this.Exchange(SETREGISTER, register, value, true);
            return answer != null && answer[1] == SETREGISTER && answer[2] == register && answer[3] == value;
        }

        public bool SetIntoCDCMode()
        {
            return this.Exchange(CDCMODE, 0, 0, false) != null;
        }

        public override string ToString()
        {
            return this.header;
        }

        /// <summary>
        /// Sends one feature report and, if asked, gets the answer report; null (and an error
        /// message) if the device can't be reached.
        /// </summary>
        private byte[] Exchange(byte command, byte register, byte value, bool getAnswer)
        {
            try
            {
                using (HidStream stream = this.device.Open())
                {
                    byte[] report = new byte[this.device.GetMaxFeatureReportLength()];
                    report[1] = command;
                    report[2] = register;
                    report[3] = value;
                    stream.SetFeature(report);
                    if (!getAnswer)
                    {
                        return report;
                    }
                    byte[] answer = new byte[report.Length];
                    stream.GetFeature(answer);
                    return answer;
                }
            }
            catch (Exception ex)
            {
                this.OnReceivedErrorMessage(new StringEventArgs(this.header + ": " + ex.Message));
                return null;
            }
        }
        #endregion

        #region events
        public event StringEventHandler receivedErrorMessage;

        protected virtual void OnReceivedErrorMessage(StringEventArgs e)
        {
            this.context.Post(delegate(object innerArgs)
            {
                if (this.receivedErrorMessage != null)
                {
                    this.receivedErrorMessage(this, e);
                }
            }, e);
        }
        #endregion
    }
}
