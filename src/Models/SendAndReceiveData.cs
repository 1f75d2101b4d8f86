/*
 * Runs every exchange with the switch over one SharpPcap device: probing adapters with a discovery
 * frame, connecting, turning a config image into frames followed by a hash frame, and pushing
 * three firmware downloads. Each send opens the device, attaches a capture handler, sends, spins
 * on flags until a reply arrives or the one-shot timer fires, then closes the device. The capture
 * callback runs on another thread and sets those flags under boolLock or Interlocked while the
 * caller polls them. Discovery or SendGetIdRequest must fill the MACs and FrameHeader before
 * SeparateFileIntoPackets, which must fill sendQueue before SendPacketQueue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Timers;
using FlexSwitch.Config.Helpers;
using FlexSwitch.Config.Models.Configuration;
using FlexSwitch.Config.Models.Init;
using FlexSwitch.Config.Models.Save;
using SharpPcap;
using SharpPcap.LibPcap;

namespace FlexSwitch.Config.Models
{
    public class SendAndReceiveData
    {
        /// <summary>
        /// Position 16 lies behind a 14-byte FrameHeader and the two zero bytes that
        /// SeparateFileIntoPackets prepends, so reads from here recover file bytes. Captured
        /// replies are tested at Offset, Offset + 1, Offset + 10 and Offset + 11.
        /// </summary>
        private const int Offset = 16;
        /// <summary>
        /// Frames waiting to be sent, filled by SeparateFileIntoPackets or FlashFirmwareConfigData
        /// and sent in insertion order.
        /// </summary>
        private readonly List<byte[]> sendQueue = new List<byte[]>();
        private CaptureDeviceList devices;
        private bool isTimeout;
        private bool isCorrectHash;
        private bool isFalseHash;
        private readonly bool isWaitingForHash = true;
        private readonly object boolLock = new object();
        private ILiveDevice device;
        private Switch flexSwitch;
        private bool isListeningForGetId = true;
        /// <summary>
        /// Counts F4 30 replies. It is reset only at the start of FlashFirmwareConfigData, so it
        /// runs across all three downloads.
        /// </summary>
        private int numberOfHandshakesReceived;
        private System.Timers.Timer timer;
        /// <summary>
        /// Kept as a long holding 0 or 1 because Interlocked.Read and Interlocked.Exchange take
        /// long, not bool.
        /// </summary>
        private long isListeningForConfigFirmwareDownloadHandshake = 0;

        public SendAndReceiveData(Switch flexSwitch)
        {
            this.flexSwitch = flexSwitch;
        }

        /// <summary>
        /// Write-only; stores the adapter's device, which then wins over the device arguments of
        /// the send methods, since those only fill a null field.
        /// </summary>
        public IInterface Adapter
        {
            set => device = value.Device;
        }

        public byte[] FlashFile { get; set; }

        /// <summary>
        /// Locked because the capture callback clears this flag on another thread while the sender
        /// spins on it.
        /// </summary>
        public bool IsListeningForGetId
        {
            get 
            {
                lock (boolLock)
                {
                    return isListeningForGetId;
                }
            }
            set
            {
                lock (boolLock)
                {
                    isListeningForGetId = value;
                }
            }
        }

        public bool IsTimeout
        {
            get 
            {
                lock (boolLock)
                {
                    return isTimeout;
                }
            }
            set
            {
                lock (boolLock)
                {
                    isTimeout = value;
                }
            }
        }

        /// <summary>
        /// Set by device_OnPacketArrival and reset by SendPacketQueue.
        /// </summary>
        private bool IsCorrectHash
        {
            get
            {
                lock (boolLock)
                {
                    return isCorrectHash;
                }
            }
        }

        private bool IsFalseHash
        {
            get
            {
                lock (boolLock)
                {
                    return isFalseHash;
                }
            }
        }

        public bool IsListeningForConfigFirmwareDownloadHandshake
        {
            get => Interlocked.Read(ref isListeningForConfigFirmwareDownloadHandshake) == 1;
            set => Interlocked.Exchange(ref isListeningForConfigFirmwareDownloadHandshake, Convert.ToInt64(value));
        }

        /// <summary>
        /// A failure to enumerate gives an empty list. The first pass keeps adapters whose 200 ms
        /// GetID probe gets a reply; if none reply, every adapter with a MAC and a usable IP is
        /// listed instead. Numbers count only added adapters, so they run 0, 1, 2 without gaps.
        /// </summary>
        public IEnumerable<IInterface> GetInterfaces()
        {
            var interfaces = new List<IInterface>();
            int deviceNumber = 0;
            try 
            {
                devices = CaptureDeviceList.Instance;
            }
            catch
            {
                return interfaces;
            }

            foreach (var device in devices)
            {
                // The MAC null check comes first because IsAdapterASwitch calls GetAddressBytes on
                // it.
                if (device.MacAddress != null && 
                    IsAdapterASwitch(device))
                {
                    if (device is LibPcapLiveDevice libPcapDevice && 
                        AddAdapterAsInterface(libPcapDevice, interfaces, deviceNumber))
                    {
                        deviceNumber++;
                    }
                }
            }
            if (interfaces.Count == 0)
            {
                foreach (var device in devices)
                {
                    if (device.MacAddress != null)
                    {
                        if (device is LibPcapLiveDevice libPcapDevice && 
                            AddAdapterAsInterface(libPcapDevice, interfaces, deviceNumber))
                        {
                            deviceNumber++;
                        }
                    }
                }
            }
            return interfaces;
        }

        /// <summary>
        /// A device and switch set earlier win; the arguments only fill null fields. Outcomes:
        /// Timeout after 2 s without a reply, CouldNotConnect on any exception, Connected with a
        /// new Switch when no switch was set before, and otherwise the result of SendInitialData.
        /// </summary>
        public Tuple<Result, Switch> SendGetIdRequest(Switch cmdSwitch, ILiveDevice cmdDevice)
        {
            var shouldReturnResult = false;
            if (flexSwitch == null)
            {
                flexSwitch = cmdSwitch;
                shouldReturnResult = true;
            }
            if (device == null)
            {
                device = cmdDevice;
            }
            IsListeningForGetId = true;
            SetTimer(2000);
            // The handler is attached before Open and StartCapture so that an early reply is not
            // missed.
            device.OnPacketArrival += device_OnPacketArrival;
            const int readTimeoutMilliseconds = 1000;
            // Must come before GetId.GetPacket, which copies this address into the frame as its
            // source.
            flexSwitch.Helper.SourceMacAddress = device.MacAddress.GetAddressBytes();
            device.Open(DeviceModes.Promiscuous | DeviceModes.DataTransferUdp | DeviceModes.NoCaptureLocal, readTimeoutMilliseconds);
            device.StartCapture();
            try
            {
                var getIdObject = new GetId();
                device.SendPacket(getIdObject.GetPacket(flexSwitch));
                while (IsListeningForGetId)
                {
                    if (IsTimeout)
                    {
                        break;
                    }
                }
                // IsTimeout is read after the loop, so a timeout that fired while the reply
                // arrived still counts as a timeout.
                timer.Close();
                if (IsTimeout)
                {
                    ShutDownDevice(device);
                    return Tuple.Create(Result.Timeout, flexSwitch);
                }
                if (shouldReturnResult)
                {
                    ShutDownDevice(device);
                    return Tuple.Create(Result.Connected, new Switch());
                }
            }
            catch (Exception)
            {
                ShutDownDevice(device);
                return Tuple.Create(Result.CouldNotConnect, flexSwitch);
            }
            return SendInitialData();
        }

        /// <summary>
        /// Cuts the image before each occurrence of 40 FA CF. Each piece gets two zero bytes in
        /// front and FrameHeader, and pieces before the last are zero-padded to a 60-byte frame.
        /// The queue is cleared first so parses don't pile up, and any exception, such as a null
        /// FrameHeader, returns FlashParsingError.
        /// </summary>
        public Result SeparateFileIntoPackets(byte[] fileContent, Switch cmdSwitch)
        {
            try
            {
                if (flexSwitch == null)
                {
                    flexSwitch = cmdSwitch;
                }

                sendQueue.Clear();
                int startIndex = 0;
                // The condition i + 2 < Length keeps the three-byte test inside the array.
                for (var i = 0; i + 2 < fileContent.Length; i++)
                {
                    //add data
                    if (fileContent[i] == 0x40 && fileContent[i + 1] == 0xFA && fileContent[i + 2] == 0xCF)
                    {
                        // A piece runs from startIndex up to i, so a marker at index 0 gives an
                        // empty piece: 2 zero bytes plus 44 padding zeros, making a 60-byte frame.
                        byte[] dataBytes = new byte[i - startIndex + 2];
                        dataBytes[0] = 0;
                        dataBytes[1] = 0;
                        for (var j = 0; j < dataBytes.Length - 2; j++)
                        {
                            dataBytes[j + 2] = fileContent[j + startIndex];
                        }

                        if (dataBytes.Length + flexSwitch.Helper.FrameHeader.Length < 60)
                        {
                            dataBytes = flexSwitch.Helper.CombineByteArrays(dataBytes, new byte[60 - dataBytes.Length - flexSwitch.Helper.FrameHeader.Length]);
                        }
                        AddToQueue(flexSwitch.Helper.CombineByteArrays(flexSwitch.Helper.FrameHeader, dataBytes));
                        // startIndex moves to the marker itself, so the next piece begins with 40
                        // FA CF.
                        startIndex = i;
                    }
                }
                // The tail after the last marker is always queued and never padded. With markers
                // at 0 and 120 in a 300-byte image, the frames are 60, 136 and 196 bytes.
                var lastDataBytes = new byte[fileContent.Length - startIndex + 2];
                lastDataBytes[0] = 0;
                lastDataBytes[1] = 0;
                for (var i = 0; i < lastDataBytes.Length - 2; i++)
                {
                    lastDataBytes[i + 2] = fileContent[i + startIndex];
                }

                AddToQueue(flexSwitch.Helper.CombineByteArrays(flexSwitch.Helper.FrameHeader, lastDataBytes));

                using (var ms = new MemoryStream())
                {
                    // don't save first packet which is normally the config header
                    for (int i = 0; i < sendQueue.Count; i++)
                    {
                        if (i != 0)
                        {
                            // Each hashed slice drops the first 16 bytes and the count from
                            // CountTrailingBytesToDrop, leaving only file bytes.
                            ms.Write(sendQueue[i], Offset, sendQueue[i].Length - Offset - CountTrailingBytesToDrop(sendQueue[i]));
                        }
                    }
                    // The same bytes are written to the temp directory and then hashed into
                    // Helper.Sha256Hash.
                    File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "test.bin"), ms.ToArray());
                    HashMe(ms.ToArray());
                }

                // Queued after hashing, so the CRC frame is neither hashed nor skipped as the
                // first packet, and it is sent last.
                var configCrc = new ConfigCrc();
                AddToQueue(configCrc.GetPacket(flexSwitch));
            }
            catch (Exception)
            {
                return Result.FlashParsingError;
            }
            return Result.SuccessfulFlashParsing;
        }

        /// <summary>
        /// Three downloads run in this order: the given file as type 2, then two embedded resources
        /// as types 1 and 3. Each queues a handshake carrying the full length plus 1024-byte
        /// chunks, and each send clears the queue. Each result replaces the previous one, so the
        /// third send's result is returned.
        /// </summary>
        public Result FlashFirmwareConfigData(string filename)
        {
            sendQueue.Clear();
            numberOfHandshakesReceived = 0;

            void AddToSendQueue(IEnumerable<byte[]> byteArrayList)
            {
                // Sequence numbers restart at 2 for each download, after the handshake's tag 1. A
                // 2500-byte image gives tags 2, 3 and 4 with length fields 1030, 1030 and 458.
                var sequenceNumber = 2;
                foreach (var data in byteArrayList)
                {
                    var downloadData = new ConfigFirmwareDownloadData(flexSwitch, data.Length);
                    sendQueue.Add(downloadData.GetPacket(sequenceNumber, data));
                    sequenceNumber++;
                }
            }

            // The file is read here for its length and read again by ParseBytes.
            var handshake = new ConfigFirmwareDownloadHandshake(flexSwitch, 2, File.ReadAllBytes(filename).Length);
            sendQueue.Add(handshake.GetPacket());

            var parser = new BinaryParser();
            AddToSendQueue(parser.ParseBytes(filename));

            var result = SendFirmwarePackageQueue();

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            
            using (var stream = assembly.GetManifestResourceStream("FlexSwitch.Config.Resources.88Q6113_fw.bin"))
            using (var reader = new BinaryReader(stream))
            {
                handshake = new ConfigFirmwareDownloadHandshake(flexSwitch, 1, (int)stream.Length);
                sendQueue.Add(handshake.GetPacket());
                AddToSendQueue(parser.ParseBytes(null, reader.ReadBytes((int)stream.Length)));
                result = SendFirmwarePackageQueue();
            }
        
            using (var stream = assembly.GetManifestResourceStream("FlexSwitch.Config.Resources.88Q6113_ntim.bin"))
            using (var reader = new BinaryReader(stream))
            {
                handshake = new ConfigFirmwareDownloadHandshake(flexSwitch, 3, (int)stream.Length);
                sendQueue.Add(handshake.GetPacket());
                AddToSendQueue(parser.ParseBytes(null, reader.ReadBytes((int)stream.Length)));
                result = SendFirmwarePackageQueue();
            }
            return result;
        }

        /// <summary>
        /// Sends the queued config frames 1 ms apart, then waits for a hash verdict; with no reply
        /// within 10 seconds the result is ErrorInOperation.
        /// </summary>
        public Result SendPacketQueue(ILiveDevice cmdDevice)
        {
            if (device == null)
            {
                device = cmdDevice;
            }
            // Verdicts from an earlier run are cleared before the timer starts, so only a reply to
            // this send ends the wait.
            isCorrectHash = false;
            isFalseHash = false;
            SetTimer(10000);
            device.OnPacketArrival += device_OnPacketArrival;
            const int readTimeoutMilliseconds = 1000;
            device.Open(DeviceModes.Promiscuous | DeviceModes.DataTransferUdp | DeviceModes.NoCaptureLocal, readTimeoutMilliseconds);
            device.StartCapture();
            // The queue is not cleared here, so a second call resends the same frames, with the
            // CRC frame last.
            foreach (var item in sendQueue)
            {
                device.SendPacket(item);
                Thread.Sleep(1);
            }
            // isWaitingForHash never changes, so only a verdict or IsTimeout ends this loop.
            while (isWaitingForHash && !IsTimeout)
            {
                if (IsCorrectHash)
                {
                    ShutDownDevice(device);
                    return Result.ConfiguredAndSaved;
                }
                if (IsFalseHash)
                {
                    ShutDownDevice(device);
                    return Result.HashFalse;
                }
            }
            ShutDownDevice(device);
            return Result.ErrorInOperation;
        }

        /// <summary>
        /// Clears IsTimeout before starting, so a previous timeout cannot end the new wait;
        /// AutoReset false makes OnTimedEvent fire once. The field is replaced each call, and
        /// ShutDownDevice closes the current timer.
        /// </summary>
        private void SetTimer(int milliseconds)
        {
            IsTimeout = false;
            timer = new System.Timers.Timer(milliseconds);
            timer.Elapsed += OnTimedEvent;
            timer.AutoReset = false;
            timer.Enabled = true;
        }

        /// <summary>
        /// Sends the handshake and waits for its F4 30 acknowledgement, then sends the data frames
        /// 1 ms apart without waiting; 10 seconds in total for the whole queue.
        /// </summary>
        private Result SendFirmwarePackageQueue()
        {
            try
            {
                // Set once per queue: the first F4 30 clears it and nothing sets it again, so only
                // the handshake frame waits.
                IsListeningForConfigFirmwareDownloadHandshake = true;
                SetTimer(10000);
                device.OnPacketArrival += device_OnPacketArrival;
                const int readTimeoutMilliseconds = 1000;
                device.Open(DeviceModes.Promiscuous | DeviceModes.DataTransferUdp | DeviceModes.NoCaptureLocal, readTimeoutMilliseconds);
                device.StartCapture();
                foreach (var item in sendQueue)
                {
                    device.SendPacket(item);
                    while (IsListeningForConfigFirmwareDownloadHandshake)
                    {
                        if (IsTimeout)
                        {
                            // The queue is cleared on timeout as on success, so the next download
                            // starts empty, and the finally block closes the device either way.
                            sendQueue.Clear();
                            return Result.ErrorInOperation;
                        }
                    }
                    Thread.Sleep(1);
                }
                sendQueue.Clear();
                device.OnPacketArrival -= device_OnPacketArrival;
                // Success needs exactly three acknowledgements in total, one for each download's
                // handshake, so only the third download gives it.
                if (numberOfHandshakesReceived == 3)
                {
                    Thread.Sleep(5000); // waiting for the process to fully finish
                    return Result.ConfiguredAndSaved;
                }
            }
            catch (Exception)
            { }
            finally
            {
                ShutDownDevice(device);
            }
            // Reached on any exception and whenever fewer than three acknowledgements were
            // counted.
            return Result.ErrorInOperation;
        }

        /// <summary>
        /// Builds FrameHeader from the MAC the callback captured and the adapter's own MAC. A null
        /// MAC makes CreateCompleteHeader throw, which maps to CouldNotConnect. SetTimer clears any
        /// earlier IsTimeout, so this returns Connected unless the 8 s timer fires before
        /// ShutDownDevice closes it.
        /// </summary>
        private Tuple<Result, Switch> SendInitialData()
        {
            SetTimer(8000);

            try
            {
                flexSwitch.Helper.CreateCompleteHeader();
            }
            catch (Exception)
            {
                ShutDownDevice(device);
                return Tuple.Create(Result.CouldNotConnect, flexSwitch);
            }
            ShutDownDevice(device);
            if (!IsTimeout)
            {
                return Tuple.Create(Result.Connected, flexSwitch);
            }
            return Tuple.Create(Result.Timeout, flexSwitch);
        }

        private void AddToQueue(byte[] packet)
        {
            sendQueue.Add(packet);
        }

        /// <summary>
        /// Scans 4-byte-aligned offsets for an FF FF FF FF word and drops everything after it while
        /// keeping the word. For example, a 100-byte frame with that word at 84–87 drops 100 − 88 =
        /// 12 bytes. Without such a word, byte 27 equal to 135 or 136 drops the last 30 bytes;
        /// otherwise nothing is dropped.
        /// </summary>
        private int CountTrailingBytesToDrop(byte[] byteArray)
        {
            for (var i = 0; i + 3 < byteArray.Length; i++)
            {
                if (i % 4 == 0)
                {
                    if (byteArray[i] == 255 && byteArray[i + 1] == 255 && byteArray[i + 2] == 255 && byteArray[i + 3] == 255)
                    {
                        return byteArray.Length - (i + 3 + 1);
                    }
                }
            }
            // The two prepended zeros line up with bytes 0–1 of a GetRequest header, so frame byte
            // 27 matches that header's byte 13, the second request code; 135 is the code
            // GetDelayRequest uses.
            if (byteArray[27] == 135 || byteArray[27] == 136)
            {
                return 30;
            }
            return 0;
        }

        /// <summary>
        /// The digest goes to Helper.Sha256Hash, which ConfigCrc.GetPacket later copies into the
        /// CRC frame.
        /// </summary>
        private void HashMe(byte[] rawData)
        {
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                flexSwitch.Helper.Sha256Hash = sha256.ComputeHash(rawData);
            }
        }

        /// <summary>
        /// Prefers the second address when it is IPv4, otherwise the first address with any IP.
        /// Adapters with neither are skipped and return false, so they use up no number.
        /// </summary>
        private bool AddAdapterAsInterface(LibPcapLiveDevice device, List<IInterface> interfaces, int deviceNumber)
        {
            if (device == null)
            {
                return false;
            }
            Interface interfaceToAdd = null;
            if (device.Addresses.Count > 1 && device.Addresses[1]?.Addr?.ipAddress?.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                interfaceToAdd = new Interface(device.Description, deviceNumber, device.MacAddress, device.Addresses[1].Addr.ipAddress, device);
            }
            else if (device.Addresses.Count > 0 && device.Addresses[0]?.Addr?.ipAddress != null)
            {
                interfaceToAdd = new Interface(device.Description, deviceNumber, device.MacAddress, device.Addresses[0].Addr.ipAddress, device);
            }
            if (interfaceToAdd != null)
            {
                interfaces.Add(interfaceToAdd);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Probes one adapter with a 200 ms timer, a 100 ms read timeout and device_CheckForGetId
        /// as the handler, which ShutDownDevice detaches. On a reply, the header is built with the
        /// six zero bytes that the handler stores as destination. SourceMacAddress is overwritten
        /// on every probe.
        /// </summary>
        private bool IsAdapterASwitch(ILiveDevice device)
        {
            IsListeningForGetId = true;
            SetTimer(200);
            device.OnPacketArrival += device_CheckForGetId;
            if (flexSwitch == null)
            {
                flexSwitch = new Switch();
            }
            flexSwitch.Helper.SourceMacAddress = device.MacAddress.GetAddressBytes();
            const int readTimeoutMilliseconds = 100;
            try 
            {
                device.Open(DeviceModes.Promiscuous | DeviceModes.DataTransferUdp | DeviceModes.NoCaptureLocal, readTimeoutMilliseconds);
                device.StartCapture();
                var getIdObject = new GetId();
                device.SendPacket(getIdObject.GetPacket(flexSwitch));
                while (IsListeningForGetId)
                {
                    if (IsTimeout)
                    {
                        break;
                    }
                }
                timer.Close();
                if (IsTimeout)
                {
                    ShutDownDevice(device);
                    return false;
                }
                flexSwitch.Helper.CreateCompleteHeader();
                ShutDownDevice(device);
                return true;
            }
            catch (Exception)
            {
                ShutDownDevice(device);
                return false;
            }
        }

        /// <summary>
        /// Close drops every OnPacketArrival handler, so none stays attached across reopenings.
        /// </summary>
        private void ShutDownDevice(ILiveDevice device)
        {
            device.StopCapture();
            device.Close();
            device.OnPacketArrival -= device_CheckForGetId;
            // Also ends the wait timer, which every caller starts before reaching here.
            timer.Close();
        }

        /// <summary>
        /// A reply is recognised by zeros at payload bytes 0-1 and 10-11 and a sender MAC starting
        /// with 38 B1 9E; the destination is set to six zero bytes.
        /// </summary>
        private void device_CheckForGetId(object sender, PacketCapture e)
        {
            RawCapture rawPacket = e.GetPacket();
            if (rawPacket.Data[Offset] == 0x00 && rawPacket.Data[Offset + 1] == 0x00)
            {
                if (rawPacket.Data[Offset + 10] == 0x00 && rawPacket.Data[Offset + 11] == 0x00 &&
                    rawPacket.Data[6] == 0x38 && rawPacket.Data[7] == 0xB1 && rawPacket.Data[8] == 0x9E)
                {
                    // Clearing the flag ends the spin in IsAdapterASwitch, which then builds the
                    // header with this destination.
                    IsListeningForGetId = false;   
                    if (flexSwitch == null)
                    {
                        flexSwitch = new Switch();
                    }  
                    flexSwitch.Helper.DestinationMacAddress = new byte[6];
                }
            }
        }

        /// <summary>
        /// One handler serves three exchanges. A zero pair with a 38 B1 9E sender yields the switch
        /// MAC, F4 30 counts a download acknowledgement, and F4 FE carries the hash verdict. F4 30
        /// and F4 FE are the request pairs of GetConfigFirmwareDownloadHandshake (244, 48) and
        /// GetConfigCRCRequest (244, 254).
        /// </summary>
        private void device_OnPacketArrival(object sender, PacketCapture e)
        {
            RawCapture rawPacket = e.GetPacket();
            if (rawPacket.Data[Offset] == 0x00 && rawPacket.Data[Offset + 1] == 0x00)
            {
                if (rawPacket.Data[Offset + 10] == 0x00 && rawPacket.Data[Offset + 11] == 0x00)
                {
                    // Offset − 10 = 6, so bytes 6–11, the reply's Ethernet source, become the
                    // destination of every later frame.
                    var destinationMacAdress = new byte[6];
                    for (var i = 0; i < 6; i++)
                    {
                        destinationMacAdress[i] = rawPacket.Data[i + Offset - 10];
                    }
                    if (destinationMacAdress[0] == 0x38 && destinationMacAdress[1] == 0xB1 && destinationMacAdress[2] == 0x9E)
                    {
                        // only write down first mac adress out of my own
                        if (flexSwitch == null)
                        {
                            flexSwitch = new Switch();
                        }
                        flexSwitch.Helper.DestinationMacAddress = destinationMacAdress;
                        IsListeningForGetId = false;
                    }
                }

                if (rawPacket.Data[Offset + 10] == 0xF4 && rawPacket.Data[Offset + 11] == 0x30)
                {
                    IsListeningForConfigFirmwareDownloadHandshake = false;
                    numberOfHandshakesReceived++;
                }

                // F4 FE carries the hash verdict: status byte 0 when the switch's hash is equal.
                if (rawPacket.Data[Offset + 10] == 0xF4 && rawPacket.Data[Offset + 11] == 0xFE)
                {
                    // Both flags are written under the lock the getters use, so afterwards exactly
                    // one of them reads true.
                    lock (boolLock)
                    {
                        isCorrectHash = rawPacket.Data[Offset + 12] == 0;
                        isFalseHash = !isCorrectHash;
                    }
                }
            }
        }
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Runs on a timer thread and only raises the flag; the spinning loops notice it on
            // their next check.
            IsTimeout = true;
        }
    }
}
