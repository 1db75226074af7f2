using System;
using System.Globalization;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;

namespace ReaderManagement
{
    /// <summary>
    /// LF reader that reads a humidity and temperature sensor transponder on a serial port.
    /// Exchange (lines end in "\r\n"): the reader sends "MEAS" once a second; the device answers
    /// "HUM=&lt;percent&gt; TEMP=&lt;degrees Celsius&gt;" with decimal points, and "?" for a value
    /// it could not read (no sensor in the field). Each answer raises SensorDataReceived, a value
    /// that can't be read as double.MinValue.
    /// </summary>
    public class RfidReaderTI_LF_MDR2
    {
        #region fields
        internal const string MEASUREREQUEST = "MEAS\r\n";
        internal static readonly Regex AnswerRegex = new Regex(@"HUM=(\S+) TEMP=(\S+)");
        private const int MEASUREINTERVAL = 1000;

        private SynchronizationContext context;
        private SerialPort mySerialPort;
        private Timer measureTimer;
        #endregion

        #region constructors
        /// <summary>
        /// Opens the port (throws if it can't) and starts measuring.
        /// </summary>
        public RfidReaderTI_LF_MDR2(string portName)
        {
            this.context = SynchronizationContext.Current ?? new SynchronizationContext();
            this.PortName = portName;
            this.mySerialPort = new SerialPort(portName, 115200);
            this.mySerialPort.NewLine = "\r\n";
            this.mySerialPort.Open();
            new Thread(this.ReadAnswers) { IsBackground = true }.Start();
            this.measureTimer = new Timer(this.Measure, null, 0, MEASUREINTERVAL);
        }
        #endregion

        #region properties
        public string PortName { get; private set; }
        #endregion

        #region methods
        public void CloseSerialPort()
        {
            this.measureTimer.Dispose();
            this.mySerialPort.Close();
        }

        private void Measure(object state)
        {
            try
            {
                this.mySerialPort.Write(MEASUREREQUEST);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs until the port is closed.
        /// </summary>
        private void ReadAnswers()
        {
            try
            {
                while (true)
                {
                    Match match = AnswerRegex.Match(this.mySerialPort.ReadLine());
                    if (match.Success)
                    {
                        this.OnSensorDataReceived(new SensorDataReceivedEventArgs(ParseValue(match.Groups[1].Value), ParseValue(match.Groups[2].Value)));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static double ParseValue(string value)
        {
            double result;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return double.MinValue;
        }
        #endregion

        #region events
        public event SensorDataReceivedEventHandler SensorDataReceived;

        protected virtual void OnSensorDataReceived(SensorDataReceivedEventArgs e)
        {
            this.context.Post(delegate(object innerArgs)
            {
                if (this.SensorDataReceived != null)
                {
                    this.SensorDataReceived(this, e);
                }
            }, e);
        }
        #endregion
    }
}
