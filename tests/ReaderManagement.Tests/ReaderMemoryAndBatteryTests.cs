/*
 * Drives RfidReader against a simulated AT reader script run by StandIn and checks the reader's
 * battery, tag log, staged write, clock, display, ISO 14443A, reflect and challenge commands.
 * Every check follows one path: subscribe to a result event, send the command, block until the
 * reader raises the event, then assert on its arguments. Await is that shared path, and it turns
 * success and failure events into a single value the assertion can read. Each test opens its own
 * StandIn and reader and closes the port at the end.
 */
using System.Text;
using Xunit;

namespace ReaderManagement.Tests
{
    /// <summary>
    /// RfidReader's battery, tag log, staged write, clock, display and ISO 14443A commands on the
    /// stand-in AT reader (stubs/AtReader), from the call through the port to the parser's event.
    /// </summary>
    public class ReaderMemoryAndBatteryTests
    {
        private const string Uid15693 = "E004010000000001";
        private const string Uid14443A = "04A1B2C3D4E5F6";

        private static RfidReader Open(StandIn standIn)
        {
            // The thread's synchronization context is cleared before the reader is built, so none
            // is current on this thread when RfidReader is constructed.
            SynchronizationContext.SetSynchronizationContext(null);
            return new RfidReader(standIn.PortName);
        }

        /// <summary>
        /// Subscribes through subscribe, makes the call and returns the first value an event hands on.
        /// </summary>
        private static T Await<T>(Action<Action<T>> subscribe, Action call)
        {
            // The task completes on the first value only: TrySetResult ignores any later event.
            // Handlers are never unsubscribed, so one left over from an earlier Await still runs
            // but does nothing on its completed source.
            var result = new TaskCompletionSource<T>();
            subscribe(value => result.TrySetResult(value));
            // The handler is attached before the command is sent, so an answer that arrives
            // quickly cannot be missed.
            call();
            // If nothing arrives within five seconds the test fails with a message. A test that
            // hangs would give none.
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(5)), "no event was raised");
            return result.Task.Result;
        }

        [Fact]
        public void ChargerSettingsAreReportedByTheFuelGauge()
        {
            using var standIn = new StandIn("AtReader/atreader.py");
            var reader = Open(standIn);
            // Both the success and the failure event feed the same source, as true and false. A
            // refused change then fails the assertion straight away instead of timing out.
            Assert.True(Await<bool>(h => { reader.changeBatteryCurrentSuccessful += (s, e) => h(true); reader.changeBatteryCurrentFailed += (s, e) => h(false); }, () => reader.ChangeBatteryCurrent(BatteryCurrent.mA0900)));
            Assert.True(Await<bool>(h => { reader.changeBatteryChargeStateSuccessful += (s, e) => h(true); reader.changeBatteryChargeStateFailed += (s, e) => h(false); }, () => reader.ChangeBatteryChargeState(true)));

            var state = Await<GetBatteryChargeStateEventArgs>(h => reader.getBatteryChargeStateSuccessful += (s, e) => h(e), reader.GetBatteryChargeState);
            // Comparing the two flags as one tuple shows both values in a single failure message.
            Assert.Equal((true, true), (state.ChargingEnabled, state.IsCharging));
            Assert.Equal(900, Await<int>(h => reader.getBatteryCurrentSuccessful += (s, e) => h(e.Value), reader.GetBatteryCurrent));
            Assert.Equal(1200, Await<int>(h => reader.getBatteryCapacitySuccessful += (s, e) => h(e.Value), reader.GetBatteryCapacity));
            Assert.Equal(60, Await<int>(h => reader.getBatteryPercentSuccessful += (s, e) => h(e.Value), reader.GetBatteryPercent));
            Assert.Equal(3840, Await<int>(h => reader.getBatteryVoltageSuccessful += (s, e) => h(e.Value), reader.GetBatteryVoltage));
            // The expected value uses integer division: 800 * 60 = 48000, and 48000 / 900 = 53.33,
            // so the reader must report the truncated 53.
            Assert.Equal(800 * 60 / 900, Await<int>(h => reader.getBatteryTimeRemainingSuccessful += (s, e) => h(e.Value), reader.GetBatteryTimeRemaining));

            // charging off: the flag comes from "+CHRG=0/0", the current is drawn (negative)
            reader.ChangeBatteryChargeState(false);
            // The change above is sent without waiting for its event. This query sees charging off
            // only because the reader answers requests in the order they were sent.
            state = Await<GetBatteryChargeStateEventArgs>(h => reader.getBatteryChargeStateSuccessful += (s, e) => h(e), reader.GetBatteryChargeState);
            Assert.Equal((false, false), (state.ChargingEnabled, state.IsCharging));
            Assert.Equal(-150, Await<int>(h => reader.getBatteryCurrentSuccessful += (s, e) => h(e.Value), reader.GetBatteryCurrent));
            reader.CloseSerialPort();
        }

        [Fact]
        public void TagLogStateAndModeSetAreReadBack()
        {
            using var standIn = new StandIn("AtReader/atreader.py");
            var reader = Open(standIn);
            foreach (var mode in new[] { WriteTagToMemoryMode.ringBuffer, WriteTagToMemoryMode.discard })
            {
                // Set and get use different event types. A nullable Mode on the get side lets an
                // unreported mode show up as a mismatch.
                Assert.Equal(mode, Await<WriteTagToMemoryMode>(h => reader.setWriteTagToMemoryModeSuccessful += (s, e) => h(e.Mode), () => reader.SetWriteTagToMemoryMode(mode)));
                Assert.Equal(mode, Await<WriteTagToMemoryMode?>(h => reader.getWriteTagToMemoryModeSuccessful += (s, e) => h(e.Mode), reader.GetWriteTagToMemoryMode));
            }
            foreach (var enable in new[] { true, false })
            {
                Assert.Equal(enable, Await<bool>(h => reader.setWriteTagToMemoryStateSuccessful += (s, e) => h(e.Enable), () => reader.SetWriteTagToMemoryState(enable)));
                Assert.Equal(enable, Await<bool?>(h => reader.getWriteTagToMemoryStateSuccessful += (s, e) => h(e.Enable), reader.GetWriteTagToMemoryState));
            }
            reader.CloseSerialPort();
        }

        [Fact]
        public void TagsSeenWhileLoggingAreReadFromReaderMemoryInPagesAndCleared()
        {
            var uids = new[] { "E004010000000001", "E004010000000002", "E004010000000003" };
            // Each UID becomes a "--tag" option with the value "UID:1:5", which puts three tags on
            // antenna 1 with RSSI 5. That is the same format RfidReaderTests reads back as antenna
            // and RSSI.
            using var standIn = new StandIn("AtReader/atreader.py", uids.SelectMany(uid => new[] { "--tag", uid + ":1:5" }).ToArray());
            var reader = Open(standIn);
            reader.SetWriteTagToMemoryState(true);
            // Logging is switched on before the scan and off after it, so exactly the three
            // sightings of this scan are stored.
            Await<bool>(h => reader.inventoryScanComplete += (s, e) => h(true), () => reader.InventoryScan(true));
            reader.SetWriteTagToMemoryState(false);

            var size = Await<GetReaderMemorySizeEventArgs>(h => reader.getReaderMemorySizeSuccessful += (s, e) => h(e), reader.GetReaderMemorySize);
            // One log entry is stored per tag seen, so 3 of the 64 entries are used.
            Assert.Equal((3, 64), (size.InternalMemoryUsed, size.InternalMemoryTotal));
            // pages of two: a full page, then a short one that ends the read
            var log = Await<List<string>>(h => reader.readAllTagsFromMemorySuccessful += (s, e) => h(e.Result), () => reader.ReadAllTagsFromMemory(2));
            // Each log entry is comma-separated with the UID in its second field, and entries come
            // back in the order the tags were listed.
            Assert.Equal(uids, log.Select(entry => entry.Split(',')[1]));

            Assert.True(Await<bool>(h => { reader.clearReaderMemorySuccessful += (s, e) => h(true); reader.clearReaderMemoryFailed += (s, e) => h(false); }, reader.ClearReaderMemory));
            // After the clear, the paged read finds nothing and returns an empty list instead of
            // failing.
            Assert.Empty(Await<List<string>>(h => reader.readAllTagsFromMemorySuccessful += (s, e) => h(e.Result), () => reader.ReadAllTagsFromMemory(2)));
            reader.CloseSerialPort();
        }

        [Fact]
        public void StagedWriteIsReadBackWrittenToTheTagAndCleared()
        {
            using var standIn = new StandIn("AtReader/atreader.py", "--tag", Uid14443A + ":1:5");
            var reader = Open(standIn);
            const string content = "AB\r\nCD";   // line ends inside the content travel as data

            // SetWritePrepare answers synchronously with a bool, unlike the event-based calls
            // around it.
            Assert.True(reader.SetWritePrepare(4, content, "id"));
            var prepared = Await<GetWritePrepareEventArgs>(h => reader.getWritePrepareSuccessful += (s, e) => h(e), () => reader.GetWritePrepare("id"));
            // Identifier is cast to string to compare it. The echoed content must keep its CR LF
            // intact.
            Assert.Equal((4u, content, "id"), (prepared.Index, prepared.Content, (string)prepared.Identifier));
            Assert.True(Await<bool>(h => { reader.writePrepareSuccessful += (s, e) => h(true); reader.writePrepareFailed += (s, e) => h(false); }, reader.WritePrepare));

            // the tag's page 1 (bytes 4..7) holds the start of the content
            reader.SelectISO14443A();
            // The bytes 0x30, 0x01 address page 1. Bytes 0 to 3 of the answer are compared below.
            var page = Await<byte[]>(h => reader.transceiveIso14443ASuccessful += (s, e) => h(e.Data), () => reader.TransceiveISO14443A(new byte[] { 0x30, 0x01 }));
            // Latin1 maps each byte to one char, so the content's character count equals its byte
            // count and CR LF is compared byte for byte.
            Assert.Equal(content, Encoding.Latin1.GetString(page, 0, content.Length));

            // Clearing with a null identifier still succeeds. Afterwards the staged content is
            // gone, so the get fails and a further WritePrepare is refused.
            Assert.NotNull(Await<ClearWritePrepareEventArgs>(h => reader.clearWritePrepareSuccessful += (s, e) => h(e), () => reader.ClearWritePrepare(null)));
            Assert.NotNull(Await<GetWritePrepareEventArgs>(h => reader.getWritePrepareFailed += (s, e) => h(e), () => reader.GetWritePrepare(null)));
            Assert.False(Await<bool>(h => { reader.writePrepareSuccessful += (s, e) => h(true); reader.writePrepareFailed += (s, e) => h(false); }, reader.WritePrepare));
            reader.CloseSerialPort();
        }

        [Fact]
        public void DeviceTimeIsTheReadersClock()
        {
            using var standIn = new StandIn("AtReader/atreader.py");
            var reader = Open(standIn);
            var time = Await<GetDeviceTimeEventArgs>(h => reader.getDeviceTimeSuccessful += (s, e) => h(e), () => reader.GetDeviceTime(RfidReader.RequestPriority.Default, "id"));
            // The reader's clock must lie within five seconds either side of local time.
            Assert.InRange(time.Time.Value, DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
            // The identifier passed with the request comes back on the event.
            Assert.Equal("id", time.Identifier);
            reader.CloseSerialPort();
        }

        [Fact]
        public void DisplayTakesTextAndRefusesWhatDoesNotFit()
        {
            using var standIn = new StandIn("AtReader/atreader.py");
            var reader = Open(standIn);
            var written = Await<WriteDisplayEventArgs>(h => reader.writeDisplaySuccessful += (s, e) => h(e), () => reader.WriteDisplay("Hello", "id"));
            Assert.Equal(("Hello", "id"), (written.Content, (string)written.Identifier));
            // A 40-character text is refused. The failure event still carries the full refused
            // content.
            var refused = Await<WriteDisplayEventArgs>(h => reader.writeDisplayFailed += (s, e) => h(e), () => reader.WriteDisplay(new string('x', 40), null));
            Assert.Equal(40, refused.Content.Length);
            reader.CloseSerialPort();
        }

        [Fact]
        public void Iso14443ATagIsSelectedThenWrittenAndRead()
        {
            using var standIn = new StandIn("AtReader/atreader.py", "--tag", Uid14443A + ":1:5");
            var reader = Open(standIn);
            // nothing selected yet: the tag is not reached
            Assert.True(Await<bool>(h => reader.transceiveIso14443AFailed += (s, e) => h(true), () => reader.TransceiveISO14443A(new byte[] { 0x30, 0x00 })));
            Assert.True(Await<bool>(h => { reader.selectIso14443ASuccessful += (s, e) => h(true); reader.selectIso14443AFailed += (s, e) => h(false); }, reader.SelectISO14443A));

            var ack = Await<byte[]>(h => reader.transceiveIso14443ASuccessful += (s, e) => h(e.Data), () => reader.TransceiveISO14443A(new byte[] { 0xA2, 0x02, 1, 2, 3, 4 }));
            // The four-byte page write is acknowledged by the single byte 0x0A.
            Assert.Equal(new byte[] { 0x0A }, ack);
            var page = Await<byte[]>(h => reader.transceiveIso14443ASuccessful += (s, e) => h(e.Data), () => reader.TransceiveISO14443A(new byte[] { 0x30, 0x02 }));
            // A read of page 2 returns 16 bytes, and the four bytes just written come first.
            Assert.Equal(16, page.Length);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, page.Take(4));
            reader.CloseSerialPort();
        }

        [Fact]
        public void ReflectReturnsTheMessageOrTheReasonItFailed()
        {
            using var standIn = new StandIn("AtReader/atreader.py", "--tag", Uid14443A + ":1:5");
            var reader = Open(standIn);
            var reflected = Await<ReflectEventArgs>(h => reader.reflectSuccessful += (s, e) => h(e), () => reader.Reflect("hello", 1, 17));
            // With the tag in the field the message comes back unchanged, after zero retries.
            Assert.Equal(("hello", 0), (reflected.Answer, reflected.Retries));

            reader.ChangeHfFieldStatus(false);
            // With the HF field off the same reflect fails, and Answer carries the reader's reason
            // instead of the message.
            var failed = Await<ReflectEventArgs>(h => reader.reflectFailed += (s, e) => h(e), () => reader.Reflect("hello", 1, 17));
            Assert.Equal("no transponder", failed.Answer);
            reader.CloseSerialPort();
        }

        [Fact]
        public void ChallengeIsReadFromTheReader()
        {
            using var standIn = new StandIn("AtReader/atreader.py");
            var reader = Open(standIn);
            // The challenge must be exactly 16 uppercase hexadecimal digits.
            Assert.Matches("^[0-9A-F]{16}$", Await<string>(h => reader.getChallengeSuccessful += (s, e) => h(e.Msg), reader.GetChallenge));
            reader.CloseSerialPort();
        }
    }
}
