/*
 * Drives SelretecReader over a serial port against the Python device program started by StandIn.
 * It covers register writes and reads, and tag sightings turned into tagChanged events in normal
 * and hold-tag modes. Each handler only adds its event args to a BlockingCollection, and the test
 * thread takes them with Next, so assertions run on the test thread whichever thread raised the
 * event.
 */
using System.Collections.Concurrent;
using Xunit;

namespace ReaderManagement.Tests
{
	/// <summary>
	/// SelretecReader on its stand-in (stubs/Selretec); events through the default context
	/// (xunit's is set aside in each test).
	/// </summary>
	public class SelretecReaderTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

		/// <summary>
		/// Waits up to five seconds for the next event, and fails the test if none comes.
		/// </summary>
		private static T Next<T>(BlockingCollection<T> events)
		{
			Assert.True(events.TryTake(out var e, Wait), "no event");
			return e;
		}

		[Fact]
		public void PowerAndOutputChannelsAreSetAndReadBack()
		{
			SynchronizationContext.SetSynchronizationContext(null);
			using var device = new StandIn("Selretec/selretec.py");
			var reader = new SelretecReader(device.PortName);
			reader.Start();
			var set = new BlockingCollection<CFGRegEventArgs>();
			var get = new BlockingCollection<CFGRegEventArgs>();
			var resets = new BlockingCollection<bool>();
			reader.setConfigRegisterAnswer += (s, e) => set.Add(e);
			reader.getConfigRegisterAnswer += (s, e) => get.Add(e);
			reader.resetRFControllerOK += (s, e) => resets.Add(true);
			reader.resetRFControllerError += (s, e) => resets.Add(false);

			reader.SetPowerLevel(5);
			var answer = Next(set);
			Assert.True(answer.Success);
			Assert.Equal(3, answer.RegNbr);
			Assert.Equal(5, answer.Content[2]);
			// Setting the power level is expected to be followed by a successful RF controller
			// reset, reported through resetRFControllerOK.
			Assert.True(Next(resets));
			reader.SetOutputChannels(4);
			Assert.Equal(4, Next(set).Content[1]);

			reader.ReadConfigRegister(3);
			reader.ReadConfigRegister(15);
			reader.ReadConfigRegister(0x20);
			// The three answers are keyed by register number, so they may arrive in any order; a
			// second answer for the same register would make ToDictionary throw.
			var read = new[] { Next(get), Next(get), Next(get) }.ToDictionary(e => e.RegNbr);
			Assert.Equal(5, read[3].Content[2]);
			Assert.Equal(4, read[15].Content[1]);
			// Register 0x20 is expected to fail, while 3 and 15 return the values written above.
			Assert.False(read[0x20].Success);
			reader.CloseSerialPort();
		}

		[Fact]
		public void StopDemoOutsideHoldTagModeLeavesATagInTheFieldShown()
		{
			SynchronizationContext.SetSynchronizationContext(null);
			using var device = new StandIn("Selretec/selretec.py");
			var reader = new SelretecReader(device.PortName);
			var tags = new BlockingCollection<TagChangedEventArgs>();
			reader.tagChanged += (s, e) => tags.Add(e);
			device.Send("E004010000000001:1");
			reader.Start();
			Assert.Equal(TagListAction.TagAdded, Next(tags).Action);
			reader.StopDemo();
			// The absence of a removal is proved by waiting one second for any event.
			Assert.False(tags.TryTake(out _, TimeSpan.FromSeconds(1)));
			reader.CloseSerialPort();
		}

		[Fact]
		public void TagsArriveThroughTagChangedAndHoldTagModeHidesThemUntilDemo()
		{
			SynchronizationContext.SetSynchronizationContext(null);
			using var device = new StandIn("Selretec/selretec.py");
			var reader = new SelretecReader(device.PortName);
			var tags = new BlockingCollection<TagChangedEventArgs>();
			reader.tagChanged += (s, e) => tags.Add(e);
			reader.Start();
			device.Send("E004010000000001:1");
			device.Send("E004010000000002:2");
			// Ordered by Uid because the two TagAdded events need not arrive in the order the
			// lines were sent.
			var seen = new[] { Next(tags), Next(tags) }.OrderBy(e => e.Tag.Uid).ToArray();
			Assert.All(seen, e => Assert.Equal(TagListAction.TagAdded, e.Action));
			Assert.Equal("E004010000000001", seen[0].Tag.Uid);
			Assert.Equal(1, seen[0].Tag.AntennaList.Single().AntennaNumber);
			Assert.Equal(2, seen[1].Tag.AntennaList.Single().AntennaNumber);

			// A leading minus takes that tag out of the field.
			device.Send("-E004010000000002:2");
			Assert.Equal(TagListAction.TagRemoved, Next(tags).Action);

			// Hold-tag mode keeps a tag that leaves the field; StopDemo hides it, StartDemo shows it again.
			reader.StartHoldTagMode();
			device.Send("-E004010000000001:1");
			Assert.False(tags.TryTake(out _, TimeSpan.FromSeconds(1)));
			reader.StopDemo();
			Assert.Equal(TagListAction.TagRemoved, Next(tags).Action);
			reader.StartDemo();
			var shown = Next(tags);
			Assert.Equal(TagListAction.TagAdded, shown.Action);
			Assert.Equal("E004010000000001", shown.Tag.Uid);
			// TimeSpan.Zero only checks that nothing is already queued: the tag removed earlier is
			// not shown again.
			Assert.False(tags.TryTake(out _, TimeSpan.Zero));
			reader.CloseSerialPort();
		}
	}
}
