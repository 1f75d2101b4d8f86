/*
 * Wraps one chunk of a firmware download into a frame: FrameHeader, then a data request header
 * tagged with the sequence number, then the chunk.
 */
using System;
using FlexSwitch.Config.Helpers;

namespace FlexSwitch.Config.Models.Configuration
{
    internal class ConfigFirmwareDownloadData
    {
        private readonly Switch flexSwitch;
        private int packetLength;

        public ConfigFirmwareDownloadData(Switch flexSwitch, int packetLength)
        {
            this.flexSwitch = flexSwitch;
            this.packetLength = packetLength;
        }

        public byte[] GetPacket(int sequenceNumber, byte[] payloadBytes)
        {
            
            byte[] data = flexSwitch.RMUHeaderRequestFactory.GetConfigFirmwareDownloadData((byte)sequenceNumber);
            // Bytes 6–7 get the payload length plus 6, in big-endian order; a 1024-byte chunk
            // gives 1030 = 0x0406, written as 04 06. FrameHeader must already exist.
            var length = BitConverter.GetBytes(unchecked((UInt16)(payloadBytes.Length + 6)));
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(length);
            }
            for (var i = 6; i < 8; i++)
            {
                data[i] = length[i - 6];
            }
            var payload = flexSwitch.Helper.CombineByteArrays(data, payloadBytes);
            return flexSwitch.Helper.CombineByteArrays(flexSwitch.Helper.FrameHeader, payload);
        }
    }
}
