/*
 * Read-only adapter view: name, number, MAC, IP, and the SharpPcap device used for capture.
 */
using System.Net;
using System.Net.NetworkInformation;
using SharpPcap;

namespace FlexSwitch.Config.Models
{
    public interface IInterface
    {
        string Name { get; }

        int Number { get; }

        PhysicalAddress MacAddress { get; }

        IPAddress IPAddress { get; }

        ILiveDevice Device { get; }
    }
}
