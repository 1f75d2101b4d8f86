/*
 * Builds the discovery frame sent before the switch's address is known. It therefore uses a fixed
 * multicast destination and needs only Helper.SourceMacAddress.
 */
using FlexSwitch.Config.Helpers;

namespace FlexSwitch.Config.Models.Init
{
    public class GetId
    {
        public byte[] GetPacket(Switch flexSwitch)
        {
            var destinationMacAddress = new byte[6] { 0x01, 0x50, 0x43, 0x00, 0x00, 0x03 };
            var etherTypeForFWCTagFromDataPlaneCPU = new byte[2] { 0x91, 0x01 };
            var frameHeader = flexSwitch.Helper.CombineByteArrays(
                flexSwitch.Helper.CombineByteArrays(destinationMacAddress, flexSwitch.Helper.SourceMacAddress),
                etherTypeForFWCTagFromDataPlaneCPU);
            byte[] rmuHeader = flexSwitch.RMUHeaderRequestFactory.GetGetIDRequest();
            rmuHeader[7] = 6;
            rmuHeader[9] = 0;
            // Header byte 7 is set to 6, then 32 zero bytes follow, giving 14 + 14 + 32 = 60 bytes
            // in all.
            var zeroPackage = flexSwitch.Helper.CombineByteArrays(rmuHeader, new byte[32]);
            return flexSwitch.Helper.CombineByteArrays(frameHeader, zeroPackage);
        }
    }
}
