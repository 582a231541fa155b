/*
 * Checks the Service helpers against known values: the Modbus CRC-16, the ASCII-mode LRC,
 * two-character hex encoding of a byte, and readers and writers that take numbers from a byte
 * array most significant byte first.
 */
using System.Text;
using Torleria.OPC.Generation8;
using Xunit;

namespace Torleria.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void Crc16IsModbusCrc()
        {
            Assert.Equal(0x4B37, Service.Crc16(Encoding.ASCII.GetBytes("123456789"), 9));
            // A read request's CRC goes out low byte first: 01 03 00 00 00 01 84 0A.
            Assert.Equal(0x0A84, Service.Crc16(new byte[] { 1, 3, 0, 0, 0, 1 }, 6));
        }

        [Fact]
        public void LrcMakesTheByteSumZero()
        {
            byte[] frame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x02 };
            // The bytes sum to 1+3+2 = 6; the LRC is the two's complement, 256-6 = 250 = 0xFA, so
            // adding it makes the sum 0 mod 256.
            Assert.Equal(0xFA, Service.Crc(frame, 6));
        }

        [Fact]
        public void AsciiHexRoundTrips()
        {
            byte[] text = new byte[2];
            Service.BinByteToAsciiByte(0x3A, text, 0);
            Assert.Equal("3A", Encoding.ASCII.GetString(text));
            Assert.Equal(0x3A, Service.AsciiByteToBinByte(text, 0));
        }

        [Fact]
        public void ByteOrderReadersReadBigEndian()
        {
            byte[] buffer = { 0x3F, 0x80, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00 };
            // 3F 80 00 00 read high byte first is the IEEE 754 single 1.0; 00 00 01 00 at offset 4
            // is 256.
            Assert.Equal(1.0f, Service.GetAndReverseSingleFromArray(buffer, 0, null));
            Assert.Equal(256, Service.GetAndReverseIntFromArray(buffer, 4, null));
            // Writing 0x1234 puts the high byte 0x12 first.
            Service.SetAndReverseUshortToArray(0x1234, buffer, 0, null);
            Assert.Equal(new byte[] { 0x12, 0x34 }, new[] { buffer[0], buffer[1] });
        }
    }
}
