/*
 * Converts between byte arrays and lowercase hex strings, so that both encryptors and Hasher can
 * return binary results as text.
 */
using System;
using System.Text;

namespace Sync.Desktop.Core.Common.Cryptography.Impl
{
    internal static class ByteEncoder
    {
        /// <summary>
        /// Reads two hex digits per byte, so "3f" gives 63. An odd-length string throws, because
        /// the last Substring asks for two characters where only one remains.
        /// </summary>
        public static byte[] DecodeBytes(string str)
        {
            var size = str.Length;
            var bytes = new byte[size / 2];
            for (var i = 0; i < size; i += 2)
            {
                bytes[i/2] = Convert.ToByte(str.Substring(i, 2), 16);
            }

            return bytes;
        }

        public static string EncodeBytes(byte[] bytes)
        {
            var hexString = new StringBuilder(bytes.Length * 2);
            foreach (var t in bytes)
            {
                // The x2 format pads to two lowercase digits, so 10 becomes "0a" and the output is
                // always twice as long as the byte count.
                hexString.AppendFormat("{0:x2}", t);
            }

            return hexString.ToString();
        }
    }
}
