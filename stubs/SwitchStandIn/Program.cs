// Stand-in for the switch, which can't be had here: on the adapter named by its argument it
// answers the RMU frames (ethertype 91 01) of FlexSwitch.Config as the tool expects them, and
// checks a config's SHA-256 as the switch does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using SharpPcap;

namespace SwitchStandIn
{
    /// <summary>
    /// Answers GetId and download handshakes, takes download data silently, keeps config frames
    /// and gives the hash verdict on the config CRC frame.
    /// </summary>
    public static class Program
    {
        private static readonly List<byte[]> configFrames = new List<byte[]>();

        public static void Main(string[] args)
        {
            var device = CaptureDeviceList.Instance.First(candidate => candidate.Name == args[0]);
            var ownMac = device.MacAddress.GetAddressBytes();
            device.OnPacketArrival += (sender, e) => Answer(device, ownMac, e.GetPacket().Data);
            device.Open(DeviceModes.Promiscuous, 1);
            device.StartCapture();
            Console.WriteLine("capturing");
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Answer(ILiveDevice device, byte[] ownMac, byte[] frame)
        {
            if (frame.Length < 28 || frame[12] != 0x91 || frame[13] != 0x01 ||
                frame.Skip(6).Take(6).SequenceEqual(ownMac))
            {
                return;
            }
            var reply = new byte[60];
            switch ((frame[26] << 8) | frame[27])
            {
                case 0x0000 when frame[16] == 0x40 && frame[17] == 0xFA && frame[18] == 0xCF:
                case 0xF430:
                    break;
                case 0xF431:
                    return;
                case 0xF4FE:
                    using (var hashed = new MemoryStream())
                    {
                        // The file's header, the first config frame, is not hashed.
                        foreach (var kept in configFrames.Skip(1))
                        {
                            hashed.Write(kept, 16, kept.Length - 16 - TrailingBytes(kept));
                        }
                        var isEqual = SHA256.HashData(hashed.ToArray()).SequenceEqual(frame.Skip(28).Take(32));
                        reply[28] = (byte)(isEqual ? 0 : 1);
                    }
                    configFrames.Clear();
                    break;
                default:
                    configFrames.Add(frame);
                    return;
            }
            Array.Copy(frame, 6, reply, 0, 6);
            Array.Copy(ownMac, 0, reply, 6, 6);
            reply[12] = 0x91;
            reply[13] = 0x01;
            reply[26] = frame[26];
            reply[27] = frame[27];
            device.SendPacket(reply);
        }

        /// <summary>
        /// The bytes that the switch leaves out at a frame's end: all after the first FF FF FF FF
        /// that starts at a multiple of 4, else 30 when byte 27 is 135 or 136, else none.
        /// </summary>
        private static int TrailingBytes(byte[] frame)
        {
            for (var i = 0; i + 3 < frame.Length; i += 4)
            {
                if (frame[i] == 0xFF && frame[i + 1] == 0xFF && frame[i + 2] == 0xFF && frame[i + 3] == 0xFF)
                {
                    return frame.Length - (i + 4);
                }
            }
            return frame[27] == 135 || frame[27] == 136 ? 30 : 0;
        }
    }
}
