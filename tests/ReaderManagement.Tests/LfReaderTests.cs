/*
 * Tests the LF sensor reader. First a Manager scan over two given ports finds it and a reading
 * arrives; then a device that sends no readable values is checked. Clearing the
 * SynchronizationContext makes the events run on the reader's threads, where BlockingCollections
 * gather them for the test thread.
 */
using System.Collections.Concurrent;
using Xunit;

namespace ReaderManagement.Tests
{
	/// <summary>
	/// The LF sensor reader on its stand-in (stubs/LFSensor); events through the default context
	/// (xunit's is set aside in each test).
	/// </summary>
	public class LfReaderTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

		/// <summary>
		/// Takes the next event, or fails the test after 5 s.
		/// </summary>
		private static T Next<T>(BlockingCollection<T> events)
		{
			Assert.True(events.TryTake(out var e, Wait), "no event");
			return e;
		}

		[Fact]
		public void ScanFindsTheSensorReaderWhoseReadingsArrive()
		{
			SynchronizationContext.SetSynchronizationContext(null);
			using var at = new StandIn("AtReader/atreader.py");
			using var sensor = new StandIn("LFSensor/lfsensor.py", "45.5", "21.3");
			var manager = new Manager(Path.Combine(Path.GetTempPath(), "LfReaderTests" + Guid.NewGuid().ToString("N")), false);
			// Only these two ports are probed, and only the sensor's port should be added as an LF
			// reader.
			manager.PortNames = () => new[] { at.PortName, sensor.PortName };
			var readers = new BlockingCollection<LFReaderListChangedEventArgs>();
			manager.LF.LFreaderListChanged += (s, e) => readers.Add(e);

			Assert.True(manager.LF.ScanOnce());
			var added = Next(readers);
			Assert.Equal((ReaderListAction.ReaderAdded, sensor.PortName), (added.action, added.reader.PortName));
			var data = new BlockingCollection<SensorDataReceivedEventArgs>();
			added.reader.SensorDataReceived += (s, e) => data.Add(e);
			var reading = Next(data);
			// The reading carries the humidity and temperature given to the sensor script.
			Assert.Equal((45.5, 21.3), (reading.Hum, reading.Temp));

			manager.LF.RemoveReader();
			Assert.Equal(ReaderListAction.ReaderRemoved, Next(readers).action);
		}

		[Fact]
		public void UnreadableSensorGivesMinValue()
		{
			SynchronizationContext.SetSynchronizationContext(null);
			// Started with no values, the sensor's readings are reported as double.MinValue for
			// both humidity and temperature.
			using var device = new StandIn("LFSensor/lfsensor.py");
			var reader = new RfidReaderTI_LF_MDR2(device.PortName);
			var data = new BlockingCollection<SensorDataReceivedEventArgs>();
			reader.SensorDataReceived += (s, e) => data.Add(e);
			Assert.True(data.TryTake(out var e, Wait));
			Assert.Equal(double.MinValue, e.Hum);
			Assert.Equal(double.MinValue, e.Temp);
			reader.CloseSerialPort();
		}
	}
}
