/*
 * Parses one of four command lines, list, connect N, config N FILE or firmware N FILE, and runs it
 * through one SendAndReceiveData built around one Switch. Every command but list picks the adapter
 * whose Number is N, stores it as Adapter and sends a GetId request. A config file or firmware
 * path is sent only when that request yields Connected. Each Result is printed, and the exit code
 * is 1 after the usage line and 0 otherwise, a failed connect included.
 */
using System;
using System.IO;
using System.Linq;
using FlexSwitch.Config.Helpers;
using FlexSwitch.Config.Models;

namespace FlexSwitch.Config
{
    /// <summary>
    /// Console start: lists the capture adapters, connects to the switch on one of them, writes a
    /// config file or flashes firmware, all through one Switch and one SendAndReceiveData.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var command = args.Length > 0 ? args[0] : string.Empty;
            var number = 0;
            var isFileCommand = command == "config" || command == "firmware";
            // && binds before ||, so usage follows when no form matches, or when a second argument
            // is not an integer, as for connect x.
            if (!(command == "list" && args.Length == 1) &&
                !(command == "connect" && args.Length == 2) &&
                !(isFileCommand && args.Length == 3 && File.Exists(args[2])) ||
                args.Length > 1 && !int.TryParse(args[1], out number))
            {
                return PrintUsage();
            }

            var flexSwitch = new Switch();
            var sendAndReceiveData = new SendAndReceiveData(flexSwitch);
            var interfaces = sendAndReceiveData.GetInterfaces().ToList();
            if (command == "list")
            {
                foreach (Interface listed in interfaces)
                {
                    Console.WriteLine(listed.DisplayName);
                }
                return 0;
            }

            // N is matched against each Interface's Number, not its place in the list.
            var adapter = interfaces.FirstOrDefault(listed => listed.Number == number);
            if (adapter == null)
            {
                return PrintUsage();
            }
            sendAndReceiveData.Adapter = adapter;
            var result = sendAndReceiveData.SendGetIdRequest(flexSwitch, adapter.Device).Item1;
            Console.WriteLine(result);
            if (result != Result.Connected || !isFileCommand)
            {
                return 0;
            }

            if (command == "config")
            {
                sendAndReceiveData.FlashFile = File.ReadAllBytes(args[2]);
                // The file is cut into packets first, and the queue is sent only if that parse
                // succeeds.
                result = sendAndReceiveData.SeparateFileIntoPackets(sendAndReceiveData.FlashFile, flexSwitch);
                Console.WriteLine(result);
                if (result == Result.SuccessfulFlashParsing)
                {
                    Console.WriteLine(sendAndReceiveData.SendPacketQueue(adapter.Device));
                }
            }
            else
            {
                Console.WriteLine(sendAndReceiveData.FlashFirmwareConfigData(args[2]));
            }
            return 0;
        }

        private static int PrintUsage()
        {
            Console.WriteLine("usage: list | connect N | config N FILE | firmware N FILE");
            return 1;
        }
    }
}
