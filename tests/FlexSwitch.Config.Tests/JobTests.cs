/*
 * Runs the program's jobs end to end on a machine where the adapter fsc-program leads to a switch
 * that answers. xUnit makes a new instance per test, so each test has its own Switch and
 * SendAndReceiveData. Most tests first call Connect, which must end in Connected and fills the
 * frame header. Link changes use the ip command and refresh the device list afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FlexSwitch.Config.Helpers;
using FlexSwitch.Config.Models;
using SharpPcap;
using Xunit;

// The device tests share one stand-in switch, and a GetId probe's 200 ms window can run out
// while other tests take the machine's cores: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlexSwitch.Config.Tests
{
    /// <summary>
    /// The four jobs, joined as Program joins them, against the stand-in switch; run only inside
    /// the program's namespace of stubs/run-here.sh, which names the adapters and MACs used here.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// A connect must put these six bytes first in FrameHeader, as the destination.
        /// </summary>
        private static readonly byte[] switchMac = { 0x38, 0xB1, 0x9E, 0x00, 0x00, 0x01 };
        /// <summary>
        /// This is the fsc-program adapter's MAC, expected as the listed address and as
        /// FrameHeader's source.
        /// </summary>
        private static readonly byte[] adapterMac = { 0x02, 0x00, 0x00, 0x00, 0x00, 0x01 };

        private readonly Switch flexSwitch = new Switch();
        private readonly SendAndReceiveData sendAndReceiveData;

        public JobTests()
        {
            sendAndReceiveData = new SendAndReceiveData(flexSwitch);
        }

        [Fact]
        public void ListGivesTheAdapterThatLeadsToTheSwitch()
        {
            // Assert.Single fails if loopback or any adapter but fsc-program is listed.
            var adapter = Assert.Single(sendAndReceiveData.GetInterfaces());

            Assert.Equal("fsc-program", adapter.Device.Name);
            Assert.Equal(adapterMac, adapter.MacAddress.GetAddressBytes());
            Assert.Equal("192.0.2.1", adapter.IPAddress.ToString());
        }

        [Fact]
        public void ListSkipsASwitchAdapterWithoutAnAddress()
        {
            // A bridge-mode macvlan on fsc-program adds a second adapter on the same link, with no
            // IP address.
            RunIp("link", "add", "fsc-noaddr", "link", "fsc-program", "type", "macvlan", "mode", "bridge");
            RunIp("link", "set", "fsc-noaddr", "up");
            try
            {
                // Without the refresh, the device list would not hold the new link.
                CaptureDeviceList.Instance.Refresh();
                // The switch answers on both adapters, but only fsc-program has an address.
                Assert.Equal("fsc-program", Assert.Single(sendAndReceiveData.GetInterfaces()).Device.Name);
            }
            finally
            {
                // Removing the link and refreshing again keeps Assert.Single true for later tests.
                RunIp("link", "delete", "fsc-noaddr");
                CaptureDeviceList.Instance.Refresh();
            }
        }

        [Fact]
        public void ConnectBuildsTheFrameHeaderToTheSwitch()
        {
            Connect();

            Assert.Equal(switchMac.Concat(adapterMac).Concat(new byte[] { 0x91, 0x01 }), flexSwitch.Helper.FrameHeader);
        }

        [Fact]
        public void ConfigIsConfiguredAndSaved()
        {
            var adapter = Connect();
            var header = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 };
            var record = new byte[] { 0x40, 0xFA, 0xCF, 0x01, 0x00, 0x0C, 0x00, 0x01, 0x00, 0x00, 0xF2, 0x71, 0x0A, 0x0B };
            // A six-byte header comes first, then three 14-byte records, each starting with the 40
            // FA CF marker.
            sendAndReceiveData.FlashFile = header.Concat(record).Concat(record).Concat(record).ToArray();

            Assert.Equal(Result.SuccessfulFlashParsing, sendAndReceiveData.SeparateFileIntoPackets(sendAndReceiveData.FlashFile, flexSwitch));
            // The queue sent here is the one the parse above built, so the two calls keep this
            // order.
            Assert.Equal(Result.ConfiguredAndSaved, sendAndReceiveData.SendPacketQueue(adapter.Device));
        }

        [Fact]
        public void FirmwareIsConfiguredAndSaved()
        {
            Connect();
            var file = Path.GetTempFileName();
            // The file is 3000 bytes, not a multiple of 1024, counting 0 to 255 and wrapping. The
            // job reads a path, hence the temp file.
            File.WriteAllBytes(file, Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());

            Assert.Equal(Result.ConfiguredAndSaved, sendAndReceiveData.FlashFirmwareConfigData(file));
            File.Delete(file);
        }

        [Fact]
        public async Task WhereNothingAnswersConnectTimesOutAndConfigEndsInAnError()
        {
            var loopback = CaptureDeviceList.Instance.First(device => device.Name == "lo");

            Assert.Equal(Result.Timeout, sendAndReceiveData.SendGetIdRequest(flexSwitch, loopback).Item1);
            // It runs on a task so that a hang fails the test: WaitAsync throws TimeoutException
            // after 20 seconds.
            var sending = Task.Run(() => sendAndReceiveData.SendPacketQueue(loopback));
            Assert.Equal(Result.ErrorInOperation, await sending.WaitAsync(TimeSpan.FromSeconds(20)));
        }

        private IInterface Connect()
        {
            // Adapter is set before the probe, as Program does.
            var adapter = sendAndReceiveData.GetInterfaces().Single();
            sendAndReceiveData.Adapter = adapter;
            Assert.Equal(Result.Connected, sendAndReceiveData.SendGetIdRequest(flexSwitch, adapter.Device).Item1);
            return adapter;
        }

        private static void RunIp(params string[] arguments)
        {
            using (var ip = System.Diagnostics.Process.Start("ip", arguments))
            {
                ip.WaitForExit();
                // The link changes need ip to exit with 0.
                Assert.Equal(0, ip.ExitCode);
            }
        }
    }
}
