/*
 * Checks how a register dump becomes text. Each record is a length byte followed by that many
 * bytes, written as hex and ended by ';'.
 */
using System;
using Xunit;

namespace SensorApiNet.Tests
{
    public class RegisterDumpStringTests
    {
        [Fact]
        public void EachRecordBecomesHexBytesEndedBySemicolon()
        {
            var sensorApi = Bench.Create();

            // 0x02 takes the next two bytes as "1A FF;", and 0x03 takes the next three as "A8 00
            // 08;".
            Assert.Equal("1A FF;A8 00 08;", sensorApi.ConvertRegisterDumpToString(new byte[] { 0x02, 0x1A, 0xFF, 0x03, 0xA8, 0x00, 0x08 }));
            // The length byte asks for three bytes but only one follows, so the conversion reads
            // past the array.
            Assert.Throws<IndexOutOfRangeException>(() => sensorApi.ConvertRegisterDumpToString(new byte[] { 0x03, 0x1A }));
        }
    }
}
