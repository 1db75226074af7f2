/*
 * Tests RfidReader's jobs against the AT reader script run by StandIn, whose options set the tag,
 * memory size, antenna count, firmware and flash size. It covers whole and partial tag memory,
 * registers, config registers, antennas, ISO modes, HF field and power, LEDs, sound, reset, HID
 * mode and firmware update. Each test makes several calls without waiting, then checks the events
 * they raise, in order, gathered into BlockingCollections or ManualResetEventSlims. A call that
 * sends nothing shows up only as a missing event.
 */
using System.Collections.Concurrent;
using Xunit;

namespace ReaderManagement.Tests
{
    /// <summary>
    /// RfidReader's tag memory, register, settings and firmware update jobs on the stand-in AT reader
    /// (stubs/AtReader), from the call through the port to the parser and its event.
    /// </summary>
    public class ReaderJobsTests
    {
        /// <summary>
        /// UID of the one tag the script is given with --tag; writes and reads are addressed to it.
        /// </summary>
        private const string Uid = "E004010000000001";

        /// <summary>
        /// A reader on the stand-in; events are raised on the reader's threads, in order.
        /// </summary>
        private static RfidReader Open(StandIn standIn)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            return new RfidReader(standIn.PortName);
        }

        /// <summary>
        /// The next event put into the log, by name (and value where it has one).
        /// </summary>
        private static string Next(BlockingCollection<string> log)
        {
            Assert.True(log.TryTake(out string raised, TimeSpan.FromSeconds(5)), "no event raised");
            return raised;
        }

        /// <summary>
        /// Memory bytes that hold line ends and bytes above 127, as tag memory may.
        /// </summary>
        private static byte[,] Pattern(int blocks, int blockSize)
        {
            // Byte i, counted row by row, is 0x0D when i % 3 is 0, 0x0A + i when it is 1, and 0xE0
            // + i % 32 when it is 2. For i = 0, 1 and 2 that gives 0x0D, 0x0B and 0xE2; for i =
            // 118 it gives 0x80.
            var memory = new byte[blocks, blockSize];
            for (int i = 0; i < blocks * blockSize; i++)
                memory[i / blockSize, i % blockSize] = (byte)(i % 3 == 0 ? 0x0D : i % 3 == 1 ? 0x0A + i : 0xE0 + i % 32);
            return memory;
        }

        [Fact]
        public void WholeTagMemoryIsWrittenAndReadBackRowByRow()
        {
            // 30 blocks of 4 bytes: more than the 112 bytes of the one-command read, so rows go one by one
            using var standIn = new StandIn("AtReader/atreader.py", "--tag", Uid + ":1:5", "--blocks", "30", "--block-size", "4");
            byte[,] memory = Pattern(30, 4);
            var rows = new BlockingCollection<ReadWriteTagMemProgressEventArgs>();

            var writer = Open(standIn);
            var informed = new ManualResetEventSlim();
            writer.tagSystemInformationReceived += (s, e) => informed.Set();
            writer.readWriteTagMemRowProgress += (s, e) => rows.Add(e);
            // System information is fetched first so that BlockCount is known, 30 here, before the
            // whole-memory write.
            writer.ScanForTagSystemInformation();
            Assert.True(informed.Wait(5000), "tagSystemInformationReceived was not raised");
            Assert.Equal(30, writer.TagInformation.BlockCount);

            // One flag per block; only block 0 is to be locked after it is written.
            bool[] lockFirstBlock = new bool[30];
            lockFirstBlock[0] = true;
            writer.WriteTagMemory(memory, false, lockFirstBlock, Uid);
            // each row reports WRITING before its write and 1 (written) after it
            for (int i = 0; i < 60; i++)
            {
                Assert.True(rows.TryTake(out var row, 5000), "row progress " + i + " missing");
                // Events come two per row, so event i belongs to row i / 2; for example, i = 5 is
                // row 2.
                Assert.Equal((i / 2, false), (row.Row, row.Read));
            }
            // Progress 1 marks every row as written.
            Assert.All(writer.TagMemoryReadWriteProgress, p => Assert.Equal(1, p));

            // the first block was locked after its write
            var refused = new ManualResetEventSlim();
            writer.writeSelectedTagMemoryFailed += (s, e) => refused.Set();
            // A write into the locked block 0 is refused.
            writer.WriteTagMemory(Uid, 0, "ZZ");
            Assert.True(refused.Wait(5000), "writeSelectedTagMemoryFailed was not raised");
            writer.CloseSerialPort();

            // A second reader on the same port, opened after the first is closed; the script keeps
            // the written memory between the two.
            var reader = Open(standIn);
            var read = new ManualResetEventSlim();
            informed.Reset();
            reader.tagSystemInformationReceived += (s, e) => informed.Set();
            reader.readWriteTagMemRowProgress += (s, e) => rows.Add(e);
            reader.readTagMemorySuccessful += (s, e) => read.Set();
            reader.ScanForTagSystemInformation();
            Assert.True(informed.Wait(5000), "tagSystemInformationReceived was not raised");
            reader.ReadTagMemory();
            Assert.True(read.Wait(5000), "readTagMemorySuccessful was not raised");
            // The 60 write events were all taken above, so the collection now holds only the read
            // events, two per row.
            Assert.Equal(60, rows.Count);
            Assert.All(rows, row => Assert.True(row.Read));
            Assert.Equal(memory, reader.TagMemory);
            // Progress 2 marks every row as read.
            Assert.All(reader.TagMemoryReadWriteProgress, p => Assert.Equal(2, p));
            reader.CloseSerialPort();
        }

        [Fact]
        public void TagMemoryByUidIsWrittenAndReadBackAlsoInOneRead()
        {
            using var standIn = new StandIn("AtReader/atreader.py", "--tag", Uid + ":1:5", "--firmware", "2.06");
            var reader = Open(standIn);
            var log = new BlockingCollection<string>();
            var memories = new BlockingCollection<TagMemoryChangedEventArgs>();
            reader.getReaderInformationsSuccessful += (s, e) => log.Add("info");
            reader.tagSystemInformationReceived += (s, e) => log.Add("system information");
            reader.writeSelectedTagMemorySuccessful += (s, e) => log.Add("written " + e.Uid + " at " + e.Position);
            reader.writeSelectedTagMemoryFailed += (s, e) => log.Add("not written " + e.Uid);
            reader.readSelectedTagMemorySuccessful += (s, e) => { memories.Add(e); log.Add("read " + e.Uid); };
            reader.readSelectedTagMemoryFailed += (s, e) => log.Add("not read " + e.Msg);
            reader.readTagMemorySuccessful += (s, e) => log.Add("whole memory read");
            reader.readWriteTagMemRowProgress += (s, e) => log.Add("row " + e.Row);

            // Bytes that include a line end, a byte above 127 and a zero, written from position 0.
            reader.WriteTagMemory(Uid, 0, new byte[] { 0x0D, 0x0A, 0xE9, 0x00, 0x41, 0x42 });
            reader.WriteTagMemory(Uid, 30, "xyz");     // two bytes past the 32 of the tag
            // Four bytes at position 28 end at byte 32, the end of the tag, and are accepted.
            reader.WriteTagMemory(Uid, 28, "abcd");
            // Reads four bytes from position 2: 0xE9, 0x00, 0x41 and 0x42.
            reader.ReadTagMemory(Uid, 2, 4);
            // No tag has this UID, so the read fails and the failure message holds the UID.
            reader.ReadTagMemory("E004010000000099", 0, 4);
            // The events come in the order of the five calls above.
            Assert.Equal("written " + Uid + " at 0", Next(log));
            Assert.Equal("not written " + Uid, Next(log));
            Assert.Equal("written " + Uid + " at 28", Next(log));
            Assert.Equal("read " + Uid, Next(log));
            Assert.Equal("not read E004010000000099", Next(log));
            var part = memories.Take();
            // Memory gives each byte as one character, 0xE9 as é and 0x00 as \0, while MemoryArray
            // keeps the bytes as one row of four.
            Assert.Equal("\u00E9\0AB", part.Memory);
            Assert.Equal(new byte[,] { { 0xE9, 0x00, 0x41, 0x42 } }, part.MemoryArray);

            // firmware 2.06 and 8 blocks of 4 bytes: the whole memory comes in one answer, without rows
            reader.UpdateReaderInformations();
            reader.ScanForTagSystemInformation();
            Assert.Equal("info", Next(log));
            Assert.Equal("system information", Next(log));
            reader.ReadTagMemory();
            Assert.Equal("whole memory read", Next(log));
            byte[,] whole = reader.TagMemory;
            // Block 0 holds the first four bytes written at position 0, and block 7, bytes 28 to
            // 31, holds "abcd".
            Assert.Equal(new byte[] { 0x0D, 0x0A, 0xE9, 0x00 }, Enumerable.Range(0, 4).Select(i => whole[0, i]));
            Assert.Equal("abcd", new string(Enumerable.Range(0, 4).Select(i => (char)whole[7, i]).ToArray()));
            // No row events and nothing else were raised, which shows the memory came in one
            // answer.
            Assert.Empty(log);
            reader.CloseSerialPort();
        }

        [Fact]
        public void RegistersWrittenAreReadBackAndAnErrorCountsAsAnAnswer()
        {
            using var standIn = new StandIn("AtReader/atreader.py");
            var reader = Open(standIn);
            var log = new BlockingCollection<string>();
            // Logs the register and its content as two hex digits each, for example "05=3C".
            reader.readRegisterSuccessful += (s, e) => log.Add(e.Register.ToString("X2") + "=" + e.Content.ToString("X2"));

            reader.WriteRegister(0x05, 0x3C);
            reader.WriteRegister(0x1F, 0xA0);
            reader.ReadRegister(0x05);
            // four registers go as three and one; register 40 does not exist and answers ERROR
            reader.ReadRegisterMulti(new byte[] { 0x1F, 0x40, 0x06, 0x05 });

            // Writes raise no readRegisterSuccessful. The first entry is the single read of 0x05,
            // followed by 0x1F, 0x06 and 0x05 from the multi read, with no entry for 0x40.
            Assert.Equal("05=3C", Next(log));
            Assert.Equal("1F=A0", Next(log));
            // Register 0x06 was never written and reads 00.
            Assert.Equal("06=00", Next(log));
            Assert.Equal("05=3C", Next(log));
            reader.CloseSerialPort();
        }

        [Fact]
        public void ConfigRegistersWrittenAreReadBack()
        {
            using var standIn = new StandIn("AtReader/atreader.py");
            var reader = Open(standIn);
            var log = new BlockingCollection<string>();
            reader.writeConfigRegisterSuccessful += (s, e) => log.Add("written");
            // Each config write raises both the plain and the Adv event, and so does each read;
            // the register number is logged in decimal.
            reader.writeConfigRegisterSuccessfulAdv += (s, e) => log.Add("written " + e.Register + "=" + e.Value.ToString("X2"));
            reader.readConfigRegisterSuccessful += (s, e) => log.Add(e.Register + "=" + e.Content.ToString("X2"));
            reader.readConfigRegisterSuccessfulAdv += (s, e) => log.Add("adv " + e.Register + "=" + e.Value.ToString("X2"));

            reader.WriteConfigRegister(12, 0x4F);
            // Written through the PW variant, which raises the same pair of events as
            // WriteConfigRegister.
            reader.WriteConfigRegisterPW(0, 0x21);
            // six registers go as five and one
            reader.ReadConfigRegister(new byte[] { 0, 1, 2, 3, 4, 12 });

            Assert.Equal(new[] { "written", "written 12=4F", "written", "written 0=21" }, Enumerable.Range(0, 4).Select(_ => Next(log)));
            // Reads come in register order, each as the plain event and then the Adv one; register
            // 0 holds 0x21 from the write above.
            Assert.Equal(new[] { "0=21", "adv 0=21" }, Enumerable.Range(0, 2).Select(_ => Next(log)));
            // Registers 1 to 4 were never written and read 00.
            for (int register = 1; register <= 4; register++)
                Assert.Equal(new[] { register + "=00", "adv " + register + "=00" }, Enumerable.Range(0, 2).Select(_ => Next(log)));
            Assert.Equal(new[] { "12=4F", "adv 12=4F" }, Enumerable.Range(0, 2).Select(_ => Next(log)));
            // The read also fills ConfigRegisterContent, indexed by register number.
            Assert.Equal(0x4F, reader.ConfigRegisterContent[12]);
            reader.CloseSerialPort();
        }

        [Fact]
        public void AntennaIsoModesHfFieldAndPowerAreSetAndReportedBack()
        {
            using var standIn = new StandIn("AtReader/atreader.py", "--antennas", "4");
            var reader = Open(standIn);
            reader.AllowHfPowerSet = true;
            var log = new BlockingCollection<string>();
            // The count is taken from the reader's property when the event fires, so it shows the
            // value just updated.
            reader.updateAntennaCountSuccessful += (s, e) => log.Add("antennas " + reader.AntennaeCount);
            reader.activateAntennaSuccessful += (s, e) => log.Add("antenna activated");
            reader.activateAntennaFailed += (s, e) => log.Add("antenna not activated");
            reader.updateIsoModesSuccessful += (s, e) => log.Add("iso " + string.Join(",", reader.IsoModes));
            reader.setIsoModesSuccessful += (s, e) => log.Add("iso set");
            reader.setIsoModesFailed += (s, e) => log.Add("iso not set");
            reader.hfFieldStatusUpdateSuccessful += (s, e) => log.Add("field " + reader.HfFieldStatus);
            reader.changeHfFieldStatusSuccessful += (s, e) => log.Add("field changed to " + reader.HfFieldStatus);
            reader.setHfPowerSuccessful += (s, e) => log.Add("power set");
            reader.setHfPowerFailed += (s, e) => log.Add("power not set");

            reader.UpdateAntennaeCount();
            reader.ActivateAntenna(4);
            // Antenna 5 is past the four the script was given and is refused.
            reader.ActivateAntenna(5);
            Assert.Equal(new[] { "antennas 4", "antenna activated", "antenna not activated" }, Enumerable.Range(0, 3).Select(_ => Next(log)));

            // ISO modes can be selected once the reader has told them
            reader.SelectIso(true, true, false);
            Assert.Equal("iso not set", Next(log));
            reader.UpdateIsoModes();
            // Before any change the script reports the first mode on and the other two off.
            Assert.Equal("iso True,False,False", Next(log));
            reader.SelectIso(true, true, false);
            reader.UpdateIsoModes();
            // The same call now succeeds, and the modes read back as selected.
            Assert.Equal(new[] { "iso set", "iso True,True,False" }, Enumerable.Range(0, 2).Select(_ => Next(log)));

            reader.UpdateHfFieldStatus();
            reader.ChangeHfFieldStatus(false);
            reader.UpdateHfFieldStatus();
            reader.SetHfPower(1);
            // Power 9 fails. With AllowHfPowerSet false, SetHfPower sends nothing and raises no
            // event, so the next entry is the field status.
            reader.SetHfPower(9);
            reader.AllowHfPowerSet = false;
            reader.SetHfPower(1);
            reader.UpdateHfFieldStatus();
            // Field status reads 1 before the change to off and 0 after it.
            Assert.Equal(new[] { "field 1", "field changed to 0", "field 0", "power set", "power not set", "field 0" }, Enumerable.Range(0, 6).Select(_ => Next(log)));
            reader.CloseSerialPort();
        }

        [Fact]
        public void LedStatesAreSetWithRetriesAndReadBack()
        {
            using var standIn = new StandIn("AtReader/atreader.py", "--antennas", "3");
            var reader = Open(standIn);
            var log = new BlockingCollection<string>();
            reader.setLEDStateSuccessful += (s, e) => log.Add("set " + e.Antenna + "=" + e.State);
            reader.setLEDStateFailed += (s, e) => log.Add("not set " + e.Antenna + "=" + e.State);
            reader.getLEDStateSingleSuccessful += (s, e) => log.Add("led " + e.Antenna + "=" + e.State);
            reader.getLEDStateSingleFailed += (s, e) => log.Add("no led");
            // States come as one string with one digit per antenna.
            reader.getAllLEDStatesSuccessful += (s, e) => log.Add("leds " + e.States);

            reader.SetLEDStateSingle(2, 1);
            reader.SetLEDStateSingle(3, 2, 2);
            reader.SetLEDStateSingle(1, 3);           // no such state: nothing is sent
            reader.SetLEDStateSingle(4, 1, 2);        // no such antenna: tried three times, one failure
            reader.GetLEDStateSingle(2);
            reader.GetLEDStateSingle(4);
            reader.GetAllLEDStates();

            // "leds 012" covers antennas 1 to 3. Antenna 1 kept 0 because state 3 was never sent,
            // antenna 2 is 1 and antenna 3 is 2. Antenna 4 is not on the reader, so its read
            // fails.
            Assert.Equal(new[] { "set 2=1", "set 3=2", "not set 4=1", "led 2=1", "no led", "leds 012" }, Enumerable.Range(0, 6).Select(_ => Next(log)));
            reader.CloseSerialPort();
        }

        [Fact]
        public void SoundResetAndSwitchToHidMode()
        {
            using var standIn = new StandIn("AtReader/atreader.py", "--antennas", "2");
            var reader = Open(standIn);
            var log = new BlockingCollection<string>();
            reader.playSoundSuccessful += (s, e) => log.Add("sound");
            reader.readerResetSuccessful += (s, e) => log.Add("reset");
            reader.writeConfigRegisterSuccessful += (s, e) => log.Add("config written");
            reader.switchModeSuccessful += (s, e) => log.Add("hid mode");
            reader.switchModeFailed += (s, e) => log.Add("no hid mode");
            reader.readConfigRegisterSuccessful += (s, e) => log.Add("config " + e.Register + "=" + e.Content.ToString("X2"));

            reader.PlaySound(50);                     // sound not allowed: nothing is sent
            reader.AllowSoundPlay = true;
            reader.PlaySound(50);
            // A reset with argument 0 is answered with one readerResetSuccessful.
            reader.ResetReader(0);
            Assert.Equal(new[] { "sound", "reset" }, Enumerable.Range(0, 2).Select(_ => Next(log)));

            // HID mode is bit 0x40 of config register 0; its other bits stay
            reader.WriteConfigRegisterPW(0, 0x21);
            reader.SwitchModeToHID();
            // The explicit write gives the first entry. SwitchModeToHID then reads register 0
            // (0x21), writes it back with 0x40 set, and reports the mode switch.
            Assert.Equal(new[] { "config written", "config 0=21", "config written", "hid mode" }, Enumerable.Range(0, 4).Select(_ => Next(log)));
            reader.ReadConfigRegister(0);
            // 0x21 with bit 0x40 set is 0x61.
            Assert.Equal("config 0=61", Next(log));
            reader.CloseSerialPort();
        }

        [Fact]
        public void FirmwareIsSentPacketByPacketUntilTheBootLoaderTakesItOrGivesUp()
        {
            using var standIn = new StandIn("AtReader/atreader.py");
            var reader = Open(standIn);
            var log = new BlockingCollection<string>();
            reader.updateStarted += (s, e) => log.Add("started " + reader.TotalUpdatePackets);
            reader.updateProgressChanged += (s, e) => log.Add("packet " + reader.CurrentUpdatePacket);
            reader.updateSuccessful += (s, e) => log.Add("successful");
            reader.updateFailed += (s, e) => log.Add("failed");

            // Empty firmware is refused with false and raises no event, so the first entry below
            // comes from the second call.
            Assert.False(reader.UpdateFirmware(new byte[0]));
            // 10 bytes go in three packets, numbered from 0; the true result only says that the
            // update started.
            Assert.True(reader.UpdateFirmware(Enumerable.Range(0, 10).Select(i => (byte)(i * 37)).ToArray()));
            Assert.Equal(new[] { "started 3", "packet 0", "packet 1", "packet 2", "successful" }, Enumerable.Range(0, 5).Select(_ => Next(log)));

            // a boot loader with 8 bytes of flash refuses the third packet
            using var small = new StandIn("AtReader/atreader.py", "--flash", "8");
            // The first reader's port is closed and a new reader is opened on the script with the
            // smaller flash.
            reader.CloseSerialPort();
            reader = Open(small);
            reader.updateStarted += (s, e) => log.Add("started " + reader.TotalUpdatePackets);
            reader.updateProgressChanged += (s, e) => log.Add("packet " + reader.CurrentUpdatePacket);
            reader.updateSuccessful += (s, e) => log.Add("successful");
            reader.updateFailed += (s, e) => log.Add("failed");
            // The result is true here too, though the update fails later; the failure comes only
            // as updateFailed after packet 1.
            Assert.True(reader.UpdateFirmware(new byte[12]));
            // 12 bytes also make three packets, and progress stops after packet 1.
            Assert.Equal(new[] { "started 3", "packet 0", "packet 1", "failed" }, Enumerable.Range(0, 4).Select(_ => Next(log)));
            reader.CloseSerialPort();
        }
    }
}
