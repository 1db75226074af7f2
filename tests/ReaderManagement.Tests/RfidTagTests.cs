/*
 * Unit tests for RfidTag. One checks how ConvertToMemoryArray cuts a character string into a
 * two-dimensional byte array with a fixed row width. The other checks that AddAntenna and
 * UpdateTemperature return true only when something changed, and that Clone gives an independent
 * antenna list.
 */
using Xunit;

namespace ReaderManagement.Tests
{
    public class RfidTagTests
    {
        [Fact]
        public void MemoryStringSplitsIntoRowsOfBytesPerAddress()
        {
            // The test reader's memory: 41 raw characters, 4 bytes per address.
            byte[,] mem = RfidTag.ConvertToMemoryArray("GALNEREL TAG MEMORY CONTENT              ", 4);

            // 41 characters at 4 per row need 11 rows: rows 0 to 9 take 40 characters, and row 10
            // holds the last space with its other three bytes left zero.
            Assert.Equal(11, mem.GetLength(0));
            Assert.Equal(4, mem.GetLength(1));
            Assert.Equal(new byte[] { (byte)'G', (byte)'A', (byte)'L', (byte)'N' }, new[] { mem[0, 0], mem[0, 1], mem[0, 2], mem[0, 3] });
            Assert.Equal((byte)'E', mem[1, 0]);
            Assert.Equal(new byte[] { (byte)' ', 0, 0, 0 }, new[] { mem[10, 0], mem[10, 1], mem[10, 2], mem[10, 3] });

            Assert.Null(RfidTag.ConvertToMemoryArray(null, 4));
        }

        [Fact]
        public void AntennaMergeReportsOnlyChanges()
        {
            var tag = new RfidTag("E004010000000001", new RfidAntenna(2, 3, 3), "", 4, "ISO 15693", 240);

            Assert.False(tag.AddAntenna(new RfidAntenna(2, 3, 3)));   // same sighting again
            Assert.True(tag.AddAntenna(new RfidAntenna(2, 5, 5)));    // new RSSI on a known antenna
            Assert.Equal(5, tag.AntennaList[0].RssiValue1);
            Assert.True(tag.AddAntenna(new RfidAntenna(1, 3, 3)));    // new antenna, kept sorted
            Assert.Equal(new[] { 1, 2 }, tag.AntennaList.Select(a => a.AntennaNumber));

            // 240 is the last constructor argument, so repeating that same value must report no
            // change.
            Assert.False(tag.UpdateTemperature(240));
            Assert.True(tag.UpdateTemperature(250));

            var copy = (RfidTag)tag.Clone();
            tag.RemoveAntenna(1);
            tag.RemoveAntenna(7);
            Assert.Equal(new[] { 2 }, tag.AntennaList.Select(a => a.AntennaNumber));
            Assert.Equal(2, copy.AntennaList.Count);                   // clones do not share the list
        }
    }
}
