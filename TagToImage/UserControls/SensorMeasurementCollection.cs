using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace TagToImage.UserControls
{
    /// <summary>
    /// One humidity and temperature sample of the LF sensor reader, placed on the chart at Time.
    /// </summary>
    public class SensorMeasurement
    {
        public double Humidity { get; set; }

        public double Temperature { get; set; }

        public double Time { get; set; }
    }

    /// <summary>
    /// The samples the sensor chart shows (MainWindow.xaml, BottomGrid.Resources).
    /// </summary>
    public class SensorMeasurementCollection : ObservableCollection<SensorMeasurement>
    {
        /// <summary>
        /// Moves every sample one step back in time. Once the chart is full, MainWindow adds the
        /// newest sample at the last time, drops the oldest and calls this, so the times stay
        /// 0..n-1. The chart is told to redraw, since the samples themselves raise no change.
        /// </summary>
        public void TimeStep()
        {
            foreach (SensorMeasurement measurement in this)
            {
                measurement.Time--;
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
