/*
 * Builds the frame that opens a firmware download: FrameHeader, the handshake request header, a
 * 9-byte block carrying the total image length and the download type, and 23 zero bytes.
 */
using System;
using FlexSwitch.Config.Helpers;

namespace FlexSwitch.Config.Models.Configuration
{
    internal class ConfigFirmwareDownloadHandshake
    {
        private readonly int downloadType;
        private readonly Switch flexSwitch;
        private readonly int packetLength;
        private readonly byte[] dataPacket = new byte[] { 0x04, 0x00, 0x00, 0x01, 0x21, 0x00, 0x00, 0x1C, 0x01 };

        public ConfigFirmwareDownloadHandshake(Switch flexSwitch, int downloadType, int packetLength)
        {
            this.flexSwitch = flexSwitch;
            this.downloadType = downloadType;
            this.packetLength = packetLength;
        }

        public byte[] GetPacket()
        {
            
            byte[] data = flexSwitch.RMUHeaderRequestFactory.GetConfigFirmwareDownloadHandshake();
            // With a 14-byte FrameHeader the frame totals 14 + 14 + 9 + 23 = 60 bytes.
            data[7] = 18;
            // The int length becomes four big-endian bytes at dataPacket 2–5; for example, 5000 =
            // 0x1388 gives 00 00 13 88. The last byte then takes the download type.
            var length = BitConverter.GetBytes(packetLength);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(length);
            }
            for (var i = 2; i < 6; i++)
            {
                dataPacket[i] = length[i - 2];
            }
            dataPacket[dataPacket.Length - 1] = (byte)downloadType;
            var payload = flexSwitch.Helper.CombineByteArrays(data, flexSwitch.Helper.CombineByteArrays(dataPacket, new byte[23]));
            return flexSwitch.Helper.CombineByteArrays(flexSwitch.Helper.FrameHeader, payload);
        }
    }
}
