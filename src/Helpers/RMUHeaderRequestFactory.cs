/*
 * Produces the 14-byte request headers that every packet builder starts from. Each public method
 * only picks the two request codes, and the data and CRC requests also pick the tag byte. Each
 * call returns a new array, so callers may overwrite bytes such as 6–7 without affecting later
 * requests.
 */
namespace FlexSwitch.Config.Helpers
{
    public class RMUHeaderRequestFactory
    {
        public byte[] GetGetIDRequest()
        {
            return GetRequest(0, 0);
        }

        public byte[] GetReadWriteRequest()
        {
            return GetRequest(32, 0);
        }

        public byte[] GetConfigVersionReadRequest()
        {
            return GetRequest(242, 112);
        }

        public byte[] GetConfigVersionWriteRequest()
        {
            return GetRequest(242, 113);
        }

        public byte[] GetConfigVersionSaveRequest()
        {
            return GetRequest(242, 114);
        }

        public byte[] GetReadWriteSaveRequest()
        {
            return GetRequest(242, 130);
        }

        public byte[] GetDelayRequest()
        {
            return GetRequest(242, 135);
        }

        public byte[] GetPTPConfigWriteRequest()
        {
            return GetRequest(242, 145);
        }

        public byte[] GetPTPConfigSaveRequest()
        {
            return GetRequest(242, 146);
        }

        public byte[] GetFWVersionRequest()
        {
            return GetRequest(242, 147);
        }

        public byte[] GetFWCapabilitiesRequest()
        {
            return GetRequest(244, 32);
        }

        public byte[] GetConfigCRCRequest()
        {
            return GetRequest(244, 254, 0x21);
        }

        public byte[] GetConfigFirmwareDownloadHandshake()
        {
            return GetRequest(244, 48);
        }
        public byte[] GetConfigFirmwareDownloadData(byte dsaTagNumber)
        {
            return GetRequest(244, 49, dsaTagNumber);
        }

        /// <summary>
        /// Layout: bytes 0–4 are fixed and byte 5 is the tag number (default 0x01). Bytes 6–7 are a
        /// field that callers rewrite, and bytes 12–13 are request1 and request2. For example,
        /// GetRequest(244, 48) ends in F4 30.
        /// </summary>
        private byte[] GetRequest(byte request1, byte request2, byte dsaTagNumber = 0x01)
        {
            return new byte[14] { 0x00, 0x00, 0x40, 0xFA, 0xCF, dsaTagNumber, 0x00, 0x2A, 0x00, 0x01, 0x00, 0x00, request1, request2 };
        }
    
    }
}
