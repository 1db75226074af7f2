using System.Collections.Concurrent;
using Xunit;

namespace ReaderManagement.Tests
{
	/// <summary>
	/// The LF sensor reader on its stand-in (stubs/LFSensor); events through the default context.
	/// </summary>
	public class LfReaderTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(3);

		public LfReaderTests()
		{
			SynchronizationContext.SetSynchronizationContext(null);
		}

		[Fact]
		public void UnreadableSensorGivesMinValue()
		{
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
