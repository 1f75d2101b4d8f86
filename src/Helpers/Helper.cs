/*
 * Holds one switch's Ethernet addresses, the 14-byte frame header built from them, and the SHA-256
 * digest sent for config checking. It also provides the byte-array concatenation that every packet
 * builder uses.
 */
using System;

namespace FlexSwitch.Config.Helpers
{
    public class Helper
    {
        public byte[] DestinationMacAddress { get; set; }

        public byte[] SourceMacAddress { get; set; }

        public byte[] FrameHeader { get; private set; }

        public byte[] Sha256Hash { get; set; } = new byte[32];

        /// <summary>
        /// FrameHeader stays null until this runs. Both MACs must be set first, since
        /// CombineByteArrays reads their lengths and throws on null.
        /// </summary>
        public void CreateCompleteHeader()
        {
            var ethertypeSpecialTag = new byte[2] { 0x91, 0x01 };
            FrameHeader = CombineByteArrays(
                CombineByteArrays(DestinationMacAddress, SourceMacAddress),
                ethertypeSpecialTag);
        }

        public byte[] CombineByteArrays(byte[] first, byte[] second)
        {
            byte[] bytes = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, bytes, 0, first.Length);
            Buffer.BlockCopy(second, 0, bytes, first.Length, second.Length);
            return bytes;
        }
    }
}
