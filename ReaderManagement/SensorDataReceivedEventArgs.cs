using System;

namespace ReaderManagement
{
    /// <summary>
    /// One humidity and temperature reading; double.MinValue marks a value that could not be read.
    /// </summary>
    public class SensorDataReceivedEventArgs : EventArgs
    {
        #region Konstruktoren
        public SensorDataReceivedEventArgs(double hum, double temp)
        {
            Hum = hum;
            Temp = temp;
        }
        #endregion

        #region Properties
        public double Hum { get; private set; }
        public double Temp { get; private set; }
        #endregion
    }
}
