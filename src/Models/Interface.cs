/*
 * Immutable record of one capture adapter, filled once by the constructor. It has two text forms:
 * ToString for lists, and DisplayName, which adds the IP.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using SharpPcap;
using SharpPcap.LibPcap;

namespace FlexSwitch.Config.Models
{
    public class Interface : IInterface
    {
        public Interface(string name,
            int number,
            PhysicalAddress macAddress,
            IPAddress ipAddress,
            ILiveDevice device)
        {
            Name = name;
            Number = number;
            MacAddress = macAddress;
            IPAddress = ipAddress;
            Device = device;
        }

        public override string ToString()
        {
            // Gives text such as "0: Ethernet (001122334455)", since PhysicalAddress prints bare
            // hex digits.
            return string.Format(
                CultureInfo.CurrentCulture,
                "{0}: {1} ({2})",
                Number,
                Name,
                MacAddress
            );
        }

        public string DisplayName
        {
            get
            {
                // Everything from '%' on is cut from the IP, so a scoped IPv6 address such as
                // fe80::1%12 shows as fe80::1. IPAddress must not be null here.
                return string.Format(
                    CultureInfo.CurrentCulture,
                    "{0}: {1}, MAC: {2}, IP: {3}",
                    Number,
                    Name,
                    MacAddress.ToString(),
                    IPAddress.ToString().Split('%')[0]
                );
            }
        }

        public string Name { get; }

        public int Number { get; }

        public PhysicalAddress MacAddress { get; }

        public IPAddress IPAddress { get; }

        public ILiveDevice Device { get; }
    }
}
