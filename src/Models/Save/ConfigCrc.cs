/*
 * Builds the last frame of a config send: FrameHeader, the CRC request header and the 32-byte
 * Helper.Sha256Hash, so HashMe and CreateCompleteHeader must run first. Byte 7 = 38 is 32 + 6.
 */
using FlexSwitch.Config.Helpers;

namespace FlexSwitch.Config.Models.Save
{
    public class ConfigCrc
    {
        public byte[] GetPacket(Switch flexSwitch)
        {
            byte[] rmuHeader = flexSwitch.RMUHeaderRequestFactory.GetConfigCRCRequest();
            rmuHeader[7] = 38;
            var payload = flexSwitch.Helper.CombineByteArrays(rmuHeader, flexSwitch.Helper.Sha256Hash);
            return flexSwitch.Helper.CombineByteArrays(flexSwitch.Helper.FrameHeader, payload);
        }
    }
}
