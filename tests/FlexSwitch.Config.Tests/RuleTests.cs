/*
 * Checks byte by byte, with no device, what the packet classes build and what
 * SeparateFileIntoPackets leaves in the Helper. The constructor gives the Helper both MACs and
 * builds the complete header that each packet must begin with. Config inputs are a header, then
 * records opening with the 40 FA CF marker. Bytes before the first marker are not hashed.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using FlexSwitch.Config.Helpers;
using FlexSwitch.Config.Models;
using FlexSwitch.Config.Models.Configuration;
using FlexSwitch.Config.Models.Init;
using FlexSwitch.Config.Models.Save;
using Xunit;

namespace FlexSwitch.Config.Tests
{
    /// <summary>
    /// The frame layouts and file rules that the jobs rest on, with no device.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Destination MAC, source MAC and ethertype 91 01 make the 14 bytes that
        /// CreateCompleteHeader must rebuild.
        /// </summary>
        private static readonly byte[] frameHeader =
            { 0x38, 0xB1, 0x9E, 0x00, 0x00, 0x01, 0x02, 0x00, 0x00, 0x00, 0x00, 0x01, 0x91, 0x01 };
        /// <summary>
        /// This is a 12-byte record; in a frame it starts at byte 16, after the header and two more
        /// bytes.
        /// </summary>
        private static readonly byte[] record =
            { 0x40, 0xFA, 0xCF, 0x01, 0x00, 0x0C, 0x00, 0x01, 0x00, 0x00, 0xF2, 0x71 };

        private readonly Switch flexSwitch = new Switch();

        public RuleTests()
        {
            flexSwitch.Helper.DestinationMacAddress = frameHeader.Take(6).ToArray();
            flexSwitch.Helper.SourceMacAddress = frameHeader.Skip(6).Take(6).ToArray();
            flexSwitch.Helper.CreateCompleteHeader();
        }

        [Fact]
        public void BinaryParserCutsChunksOf1024Bytes()
        {
            var bytes = Enumerable.Range(0, 2049).Select(i => (byte)i).ToArray();

            // 2049 is 2 × 1024 + 1, so the cut gives 1024, 1024 and 1, which join back to the
            // input with nothing padded.
            var chunks = new BinaryParser().ParseBytes(null, bytes).ToList();

            Assert.Equal(new[] { 1024, 1024, 1 }, chunks.Select(chunk => chunk.Length));
            Assert.Equal(bytes, chunks.SelectMany(chunk => chunk));
        }

        [Fact]
        public void DownloadFramesCarryTheirLengthsTypeAndSequenceNumber()
        {
            var handshake = new ConfigFirmwareDownloadHandshake(flexSwitch, 3, 70000).GetPacket();
            var data = new ConfigFirmwareDownloadData(flexSwitch, 1024).GetPacket(258, new byte[1024]);

            Assert.Equal(60, handshake.Length);
            Assert.Equal(frameHeader, handshake.Take(14));
            Assert.Equal(new byte[] { 0xF4, 0x30 }, handshake.Skip(26).Take(2));
            // 70000 is 0x00011170, written big-endian at bytes 30 to 33.
            Assert.Equal(new byte[] { 0x00, 0x01, 0x11, 0x70 }, handshake.Skip(30).Take(4));
            Assert.Equal(3, handshake[36]);
            // The frame is 14 header bytes, 14 more, then the whole chunk.
            Assert.Equal(14 + 14 + 1024, data.Length);
            Assert.Equal(new byte[] { 0x02, 0x04, 0x06 }, data.Skip(19).Take(3));
            Assert.Equal(new byte[] { 0xF4, 0x31 }, data.Skip(26).Take(2));
        }

        [Fact]
        public void GetIdProbesTheFixedAddressFromTheSourceMac()
        {
            var packet = new GetId().GetPacket(flexSwitch);

            Assert.Equal(60, packet.Length);
            // The destination is fixed, not the Helper's; only the source MAC and ethertype come
            // from the header.
            Assert.Equal(new byte[] { 0x01, 0x50, 0x43, 0x00, 0x00, 0x03 }, packet.Take(6));
            Assert.Equal(frameHeader.Skip(6), packet.Skip(6).Take(8));
            Assert.Equal(new byte[] { 0x00, 0x00, 0x40, 0xFA, 0xCF, 0x01, 0x00, 0x06 }, packet.Skip(14).Take(8));
            Assert.All(packet.Skip(22), b => Assert.Equal(0, b));
        }

        [Fact]
        public void ConfigCrcCarriesTheHash()
        {
            flexSwitch.Helper.Sha256Hash = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

            var packet = new ConfigCrc().GetPacket(flexSwitch);

            Assert.Equal(frameHeader, packet.Take(14));
            Assert.Equal(new byte[] { 0x00, 0x00, 0x40, 0xFA, 0xCF, 0x21, 0x00, 0x26, 0x00, 0x01, 0x00, 0x00, 0xF4, 0xFE }, packet.Skip(14).Take(14));
            // The 32-byte hash fills bytes 28 to 59, so the frame is exactly 60 bytes.
            Assert.Equal(flexSwitch.Helper.Sha256Hash, packet.Skip(28));
        }

        [Fact]
        public void ConfigIsSplitAtMarkersAndHashedWithoutItsHeader()
        {
            var header = new byte[] { 0x11, 0x22, 0x33 };
            var shortRecord = new byte[] { 0x40, 0xFA, 0xCF, 0x01, 0x05, 0x06 };
            // Ends in FF FF FF FF at frame byte 24: what follows it is not hashed.
            var lastRecord = new byte[] { 0x40, 0xFA, 0xCF, 0x02, 0x05, 0x06, 0x07, 0x08, 0xFF, 0xFF, 0xFF, 0xFF, 0xAA, 0xBB };
            // In frames the short record fills bytes 16 to 21, and the last one fills 16 to 29
            // with FF FF FF FF at 24 to 27.
            var file = header.Concat(shortRecord).Concat(lastRecord).ToArray();

            Assert.Equal(Result.SuccessfulFlashParsing, new SendAndReceiveData(flexSwitch).SeparateFileIntoPackets(file, null));
            // A short record is padded with zeros to a 60-byte frame: 14 + 2 + 6 + 38.
            var hashed = shortRecord.Concat(new byte[38]).Concat(lastRecord.Take(12)).ToArray();
            // The hash covers each frame from byte 16: the short one with its padding and the last
            // one through FF FF FF FF, leaving out the file header and AA BB.
            Assert.Equal(SHA256.HashData(hashed), flexSwitch.Helper.Sha256Hash);
        }

        [Fact]
        public void ConfigIsParsedWhateverItsLastBytes()
        {
            var header = new byte[] { 0x11, 0x22, 0x33 };
            // A 29-byte last frame with FF at its byte 28, then the same frame ending in 40.
            var recordEndingInFF = record.Append((byte)0xFF).ToArray();
            // One input ends in a lone FF, the other in 40, a marker's first byte; in both the
            // whole record is hashed.
            foreach (var lastRecord in new[] { recordEndingInFF, recordEndingInFF.Append((byte)0x40).ToArray() })
            {
                Assert.Equal(Result.SuccessfulFlashParsing, new SendAndReceiveData(flexSwitch).SeparateFileIntoPackets(header.Concat(lastRecord).ToArray(), null));
                // The header before the only record is dropped, so the hash is that record's
                // alone, with no padding.
                Assert.Equal(SHA256.HashData(lastRecord), flexSwitch.Helper.Sha256Hash);
            }
        }

        [Fact]
        public void ConfigIsParsedFromAFolderThatCannotBeWritten()
        {
            var folder = Directory.GetCurrentDirectory();
            // Not even root can make a file in /proc.
            Directory.SetCurrentDirectory("/proc");
            try
            {
                // The input starts with a marker, so the file header is empty.
                Assert.Equal(Result.SuccessfulFlashParsing, new SendAndReceiveData(flexSwitch).SeparateFileIntoPackets(record.Concat(record).ToArray(), null));
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
            }
        }

        [Fact]
        public void ConfigFailsWithoutFrameHeader()
        {
            // A fresh Switch has no MACs or built header, and parsing fails on the same record
            // that parses above.
            Assert.Equal(Result.FlashParsingError, new SendAndReceiveData(new Switch()).SeparateFileIntoPackets(record, null));
        }
    }
}
