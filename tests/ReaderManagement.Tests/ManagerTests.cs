/*
 * Tests Manager: test readers and their tags, writing and rereading the reader-type catalogue,
 * port scans that add and drop readers, and removing readers. Each test clears the
 * SynchronizationContext so events arrive on other threads and queue in BlockingCollections. Next
 * waits up to 5 s for each event, and the assertions take events in the order they are raised.
 */
using System.Collections.Concurrent;
using Xunit;

namespace ReaderManagement.Tests
{
	/// <summary>
	/// The Manager with test readers and with stand-in readers on the ports it is given to probe;
	/// events through the default context (xunit's is set aside in each test).
	/// </summary>
	public class ManagerTests : IDisposable
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
		/// <summary>
		/// A folder unique to each test instance, given to every Manager as its folder and deleted
		/// with its contents in Dispose.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "ManagerTests" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
		}

		private static T Next<T>(BlockingCollection<T> events)
		{
			Assert.True(events.TryTake(out var e, Wait), "no event");
			return e;
		}

		[Fact]
		public void TestReaderArrivesAndBringsItsTagOnTheConfiguredAntennas()
		{
			SynchronizationContext.SetSynchronizationContext(null);
			var manager = new Manager(folder, false);
			var readers = new BlockingCollection<ReaderListChangedEventArgs>();
			manager.readerListChanged += (s, e) => readers.Add(e);
			manager.AddTestReader("Test reader", false, false, 96, 500, false);

			var added = Next(readers);
			Assert.Equal((ReaderListAction.ReaderAdded, true), (added.action, added.localReader));
			var reader = manager.GetReader(added.portName);
			// The first test reader takes the port name TEST1.
			Assert.Equal(("TEST1", true, "Test reader"), (reader.PortName, reader.IsTestReader, reader.ReaderType));

			var tags = new BlockingCollection<TagChangedEventArgs>();
			reader.tagChanged += (s, e) => tags.Add(e);
			reader.InitializeReader();
			var first = Next(tags);
			Assert.Equal(TagListAction.TagAdded, first.Action);
			var second = Next(tags);
			// The second event for the same tag carries the antennas it was seen on, 1 and 2.
			Assert.Equal(first.Tag.Uid, second.Tag.Uid);
			Assert.Equal(new[] { 1, 2 }, second.Tag.AntennaList.Select(a => a.AntennaNumber).OrderBy(n => n));
		}

		[Fact]
		public void WrittenCatalogueIsReadBackByANewManager()
		{
			SynchronizationContext.SetSynchronizationContext(null);
			var manager = new Manager(folder, false);
			// Emptied first so the file holds just this one type, and Single below proves nothing
			// else comes back.
			manager.ClearReaderTypesList();
			manager.AddReaderType(new ReaderType("Desk reader", "FW 2.07", true, false, true));
			manager.WriteReaderTypesToFile();

			// A second Manager on the same folder reads the catalogue from the file written above.
			var read = new Manager(folder, false).GetReaderTypes().Single();
			Assert.Equal(("Desk reader", "FW 2.07", true, false, true), (read.Name, read.SearchString, read.AllowSoundPlay, read.AllowHfPowerSet, read.DisplayBatteryState));
		}

		[Fact]
		public void ScanAddsTheReadersTheCatalogueNamesAndDropsThoseWhosePortIsGone()
		{
			SynchronizationContext.SetSynchronizationContext(null);
			using var at = new StandIn("AtReader/atreader.py");
			using var selretec = new StandIn("Selretec/selretec.py");
			var manager = new Manager(folder, false);
			var ports = new[] { at.PortName, selretec.PortName };
			// The lambda reads the variable ports at each scan, so assigning it further down
			// changes the ports later scans see.
			manager.PortNames = () => ports;
			var readers = new BlockingCollection<ReaderListChangedEventArgs>();
			var selretecReaders = new BlockingCollection<SelretecReaderListChangedEventArgs>();
			var scans = new BlockingCollection<ScanCompletedEventArgs>();
			manager.readerListChanged += (s, e) => readers.Add(e);
			manager.selretecReaderListChanged += (s, e) => selretecReaders.Add(e);
			manager.scanCompleted += (s, e) => scans.Add(e);

			Assert.True(manager.ScanOnce());
			// A second scan asked for while the first one runs is refused with false.
			Assert.False(manager.ScanOnce());
			var scan = Next(scans);
			// Two readers are found, one per port, and AutomaticScan is false because a call asked
			// for the scan.
			Assert.Equal((2, false), (scan.ReaderCount, scan.AutomaticScan));
			var added = Next(readers);
			Assert.Equal((at.PortName, ReaderListAction.ReaderAdded), (added.portName, added.action));
			Assert.Equal("RFID reader", manager.GetReader(at.PortName).ReaderType);
			// The Selretec reader is announced on its own event; readerListChanged carries only
			// the AT reader, as the removal below also shows.
			Assert.Equal(selretec.PortName, Next(selretecReaders).Reader.PortName);

			// ports in use are not probed again
			Assert.True(manager.ScanOnce());
			Assert.Equal(0, Next(scans).ReaderCount);

			ports = new string[0];
			// With no ports left, the next scan drops both readers and announces each removal.
			Assert.True(manager.ScanOnce());
			Next(scans);
			var lost = Next(readers);
			Assert.Equal((at.PortName, ReaderListAction.ReaderRemoved), (lost.portName, lost.action));
			Assert.Null(manager.GetReader(at.PortName));
			Assert.Equal(ReaderListAction.ReaderRemoved, Next(selretecReaders).Action);
		}

		[Fact]
		public void RemoveReaderDropsAndAnnouncesTheReader()
		{
			SynchronizationContext.SetSynchronizationContext(null);
			var manager = new Manager(folder, false);
			var removed = new BlockingCollection<string>();
			manager.readerListChanged += (s, e) =>
			{
				if (e.action == ReaderListAction.ReaderRemoved)
					removed.Add(e.portName);
			};
			manager.AddTestReader("Test reader", false, false, 2, 1, false);
			// Two test readers, named TEST1 and TEST2 in the order they are added.
			manager.AddTestReader("Test reader", false, false, 2, 1, false);

			manager.RemoveReader("TEST1");
			Assert.Equal("TEST1", Next(removed));
			Assert.Null(manager.GetReader("TEST1"));
			Assert.NotNull(manager.GetReader("TEST2"));

			// Called without a port name, it removes TEST2, the one reader left.
			manager.RemoveReader();
			Assert.Equal("TEST2", Next(removed));
			Assert.Null(manager.GetReader("TEST2"));
		}
	}
}
