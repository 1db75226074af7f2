/*
 * Checks RfidReader's start-up queries, inventory, scan mode, tag events, hold-tag mode and
 * failure handling against the simulated AT reader that StandIn runs over a pseudo-terminal. Each
 * test starts its own StandIn with command-line options that set the serial number, firmware
 * details, antenna count and tags in the field, opens a reader on its port, and waits on events
 * with a five-second limit. Tag events and command results arrive on the reader's threads, so
 * collected events are locked or signalled through wait handles.
 */
using Xunit;

namespace ReaderManagement.Tests
{
    /// <summary>
    /// RfidReader on the stand-in AT reader (stubs/AtReader/atreader.py) through a pseudo-terminal.
    /// </summary>
    public class RfidReaderTests
    {
        private const string Uid1 = "E004010000000001";
        private const string Uid2 = "E004010000000002";

        /// <summary>
        /// Each tag option is "UID:antenna:RSSI". Uid1 is seen on antennas 1 and 2 and Uid2 on
        /// antenna 3, so two distinct tags give three sightings.
        /// </summary>
        private static readonly string[] TwoTags = { "--antennas", "4", "--tag", Uid1 + ":1:5", "--tag", Uid1 + ":2:3", "--tag", Uid2 + ":3:7" };

        /// <summary>
        /// A reader on a fresh stand-in; events are raised on the reader's threads, in order.
        /// </summary>
        private static RfidReader Open(StandIn standIn)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            return new RfidReader(standIn.PortName);
        }

        private static void Wait(ManualResetEventSlim raised, string what)
        {
            // Wait turns a missing event into a test failure that names the event, instead of a
            // hang.
            Assert.True(raised.Wait(TimeSpan.FromSeconds(5)), what + " was not raised");
        }

        [Fact]
        public void InitializeReaderQueriesTheStartUpState()
        {
            // The options set the values that the assertions below read back from the reader's
            // properties.
            using var standIn = new StandIn("AtReader/atreader.py", "--serial", "4711", "--firmware", "2.07", "--build", "15", "--date", "2015-03-02", "--antennas", "4");
            var reader = Open(standIn);
            var infos = new ManualResetEventSlim();
            var isoModes = new ManualResetEventSlim();
            reader.getReaderInformationsSuccessful += (s, e) => infos.Set();
            reader.updateIsoModesSuccessful += (s, e) => isoModes.Set();

            reader.InitializeReader();

            Wait(infos, "getReaderInformationsSuccessful");
            Wait(isoModes, "updateIsoModesSuccessful");         // the last of the start-up queries
            // The properties are read only after the last start-up event, because earlier queries
            // fill them before that point.
            Assert.Equal("4711", reader.SerialNumber);
            Assert.Equal("2.07", reader.Infos.FirmwareVersion);
            Assert.Equal("15", reader.Infos.FirmwareBuild);
            Assert.Equal("2015-03-02", reader.Infos.FirmwareDate);
            Assert.Equal(4, reader.AntennaeCount);
            Assert.Equal(ScanModeFlags.Disable, reader.ScanModeF);
            Assert.Equal(1, reader.HfFieldStatus);
            // Of the three ISO modes, only the first is reported as enabled.
            Assert.Equal(new[] { true, false, false }, reader.IsoModes);
            Assert.True(reader.IsoselectEnabled);
            reader.CloseSerialPort();
        }

        [Fact]
        public void InventoryListsTheTagsWithAntennasAndRssi()
        {
            using var standIn = new StandIn("AtReader/atreader.py", TwoTags);
            var reader = Open(standIn);
            var done = new ManualResetEventSlim();
            reader.inventoryScanComplete += (s, e) => done.Set();

            reader.InventoryScan(true);

            Wait(done, "inventoryScanComplete");
            // The tags are sorted by UID, so the assertion does not depend on the order the reader
            // lists them. Uid1's two sightings merge into one entry with two antennas.
            var tags = reader.GetTagList().OrderBy(t => t.Uid).ToList();
            Assert.Equal(new[] { Uid1, Uid2 }, tags.Select(t => t.Uid));
            Assert.Equal(new[] { (1, 5), (2, 3) }, tags[0].AntennaList.Select(a => (a.AntennaNumber, (int)a.RssiValue1)));
            Assert.Equal(new[] { (3, 7) }, tags[1].AntennaList.Select(a => (a.AntennaNumber, (int)a.RssiValue1)));
            reader.CloseSerialPort();
        }

        [Fact]
        public void ScanModeSetIsReadBack()
        {
            using var standIn = new StandIn("AtReader/atreader.py");
            var reader = Open(standIn);
            var changed = new ManualResetEventSlim();
            var updated = new ManualResetEventSlim();
            reader.changeScanModeSuccessful += (s, e) => changed.Set();
            reader.updateScanModeSuccessful += (s, e) => updated.Set();

            reader.ChangeScanMode(true, true, false, true, false, false, true);
            Wait(changed, "changeScanModeSuccessful");
            // The flags are copied right after the change, before UpdateScanMode overwrites
            // ScanModeF with what the reader reports.
            var set = reader.ScanModeF;
            reader.UpdateScanMode();
            Wait(updated, "updateScanModeSuccessful");

            var expected = ScanModeFlags.Enable | ScanModeFlags.AC | ScanModeFlags.Rssi | ScanModeFlags.Type;
            Assert.Equal(expected | ScanModeFlags.Multi, set);
            Assert.Equal(expected, reader.ScanModeF);   // the reader reports no word for Multi

            // The event is still set from the first query, so it must be reset or the next Wait
            // would pass at once.
            updated.Reset();
            // DisableScan is not awaited. The following query sees Disable because the reader
            // handles requests in order.
            reader.DisableScan();
            reader.UpdateScanMode();
            Wait(updated, "updateScanModeSuccessful");
            Assert.Equal(ScanModeFlags.Disable, reader.ScanModeF);
            reader.CloseSerialPort();
        }

        [Fact]
        public void TagsArriveThroughTagChangedWhileScanning()
        {
            using var standIn = new StandIn("AtReader/atreader.py", TwoTags);
            var reader = Open(standIn);
            var events = new List<TagChangedEventArgs>();
            var allSeen = new ManualResetEventSlim();
            // The handler runs on a reader thread, so the list is locked. The signal fires on
            // exactly the third sighting.
            reader.tagChanged += (s, e) => { lock (events) { events.Add(e); if (events.Count == 3) allSeen.Set(); } };

            reader.ChangeScanMode(true, true, true, true, false, false, true);

            Wait(allSeen, "tagChanged for three sightings");
            // Uid1's second antenna updates the tag it already added instead of adding a new one.
            // Uid2 is then added.
            Assert.Equal(new[] { TagListAction.TagAdded, TagListAction.TagUpdated, TagListAction.TagAdded }, events.Select(e => e.Action));
            // The updated tag carries both of Uid1's antennas.
            Assert.Equal(new[] { 1, 2 }, events[1].Tag.AntennaList.Select(a => a.AntennaNumber));
            Assert.Equal(7, events[2].Tag.AntennaList.Single(a => a.AntennaNumber == 3).RssiValue1);
            Assert.Equal("ISO15693", events[2].Tag.Type);
            reader.CloseSerialPort();
        }

        [Fact]
        public void HoldTagModeKeepsTagsThatLeaveAndHidesThemOnRequest()
        {
            using var standIn = new StandIn("AtReader/atreader.py", "--antennas", "2", "--tag", Uid1 + ":1:5");
            var reader = Open(standIn);
            var events = new List<(TagListAction, string)>();
            // The semaphore counts every event, so Next(n) consumes exactly n events and none can
            // be lost between calls.
            var raised = new SemaphoreSlim(0);
            reader.tagChanged += (s, e) => { lock (events) events.Add((e.Action, e.Tag.Uid)); raised.Release(); };
            void Next(int count) { for (int i = 0; i < count; i++) Assert.True(raised.Wait(TimeSpan.FromSeconds(5)), "tagChanged missing"); }

            reader.ChangeScanMode(true, true, true, false, false, false, false);
            Next(1);
            // Send writes a command line to the simulated reader, which removes or adds a tag in
            // the field.
            standIn.Send("remove " + Uid1 + " 1");
            Next(1);                                         // left the field: removed
            reader.StartHoldTagMode();
            standIn.Send("add " + Uid1 + " 1 5");
            Next(1);
            standIn.Send("remove " + Uid1 + " 1");          // held: no event
            standIn.Send("add " + Uid2 + " 2 3");
            Next(1);
            Assert.Equal(new[] { Uid1, Uid2 }, reader.GetTagList().Select(t => t.Uid).OrderBy(u => u));

            reader.StopDemo();                               // hidden, still held
            // Hiding raises one removal for each of the two held tags.
            Next(2);
            Assert.Empty(reader.GetTagList());
            reader.StartHoldTagMode();                       // again, as on a reader switch: still hidden
            reader.StartDemo();
            // StartDemo shows both held tags again, with one add each.
            Next(2);
            reader.HoldTagModeRemoveAllTags();
            // Removing all tags raises one removal per tag and empties the list.
            Next(2);
            Assert.Empty(reader.GetTagList());

            var A = TagListAction.TagAdded;
            var R = TagListAction.TagRemoved;
            // The ten actions cover all the Next calls in order: 1 + 1 + 1 + 1 + 2 + 2 + 2.
            Assert.Equal(new[] { A, R, A, A, R, R, A, A, R, R }, events.Select(e => e.Item1));
            // Event index 3 is the first sighting of Uid2. The events before it are Uid1 being
            // added, removed and added again.
            Assert.Equal(Uid2, events[3].Item2);
            reader.CloseSerialPort();
        }

        [Fact]
        public void ErrorAnswerRaisesTheFailureEvent()
        {
            // no tag in the field: AT+S answers ERROR
            using var standIn = new StandIn("AtReader/atreader.py");
            var reader = Open(standIn);
            var failed = new ManualResetEventSlim();
            reader.tagSystemInformationNotReceived += (s, e) => failed.Set();

            reader.ScanForTagSystemInformation();

            Wait(failed, "tagSystemInformationNotReceived");
            // After the failure, TagInformation stays null.
            Assert.Null(reader.TagInformation);
            reader.CloseSerialPort();
        }

        [Fact]
        public void SilentReaderTimesOutIntoTheFailureEventAndTheQueueMovesOn()
        {
            using var standIn = new StandIn("AtReader/atreader.py", "--silent");
            var reader = Open(standIn);
            // A short timeout keeps both queued failures inside the five-second waits.
            reader.RequestTimeout = 200;
            var infoFailed = new ManualResetEventSlim();
            var antennasFailed = new ManualResetEventSlim();
            reader.getReaderInformationsFailed += (s, e) => infoFailed.Set();
            reader.updateAntennaCountFailed += (s, e) => antennasFailed.Set();

            reader.UpdateReaderInformations();
            // The second request is queued behind the first. Its failure event shows that the
            // queue moved on after the first request timed out.
            reader.UpdateAntennaeCount();

            Wait(infoFailed, "getReaderInformationsFailed");
            Wait(antennasFailed, "updateAntennaCountFailed");
            reader.CloseSerialPort();
        }
    }
}
