/*
 * Cuts a byte array, or a file's contents when no array is given, into consecutive chunks of at
 * most 1024 bytes, kept in order. Every chunk is full size except possibly the last, and an empty
 * input gives an empty list.
 */
using System.Collections.Generic;
using System.IO;

namespace FlexSwitch.Config.Helpers
{
    internal class BinaryParser
    {
        public IEnumerable<byte[]> ParseBytes(string filename = "", byte[] byteArray = null)
        {
            byte[] binaryArray = byteArray ?? File.ReadAllBytes(filename);
            int offset = 0;
            int GetUpperLimit()
            {
                if (binaryArray.Length - offset < 1024)
                {
                    return binaryArray.Length - offset;
                }
                else
                {
                    return 1024;
                }
            }
            var byteArrayList = new List<byte[]>();
            // offset grows by 1024 each pass and i is reloaded from it, so a 2500-byte input
            // yields chunks of 1024, 1024 and 452 bytes.
            for (var i = offset; (i < binaryArray.Length); i = offset)
            {
                var upperLimit = GetUpperLimit();
                byte[] dataBytes = new byte[upperLimit];
                for (var j = 0; j < upperLimit; j++)
                {
                    dataBytes[j] = binaryArray[i + j];
                }
                byteArrayList.Add(dataBytes);
                offset += 1024;

            }

            return byteArrayList;
        }
    }
}
