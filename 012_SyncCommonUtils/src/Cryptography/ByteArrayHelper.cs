namespace Sync.Common.Utils.Cryptography
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Sync.Common.Contracts;

    /// <summary>
    ///     Helpers for the byte arrays of the cryptographic services: hex text, salts, joining and reading.
    /// </summary>
    public static class ByteArrayHelper
    {
        /// <summary>
        ///     Lower case hex text of the bytes, two digits a byte.
        /// </summary>
        public static string HexEncode(byte[] bytes)
        {
            Guard.NotNull(bytes, "bytes");

            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                builder.Append(b.ToString("x2"));
            }

            return builder.ToString();
        }

        /// <summary>
        ///     The bytes of hex text (two digits a byte, either case).
        /// </summary>
        public static byte[] GetByteFromHex(this string hex)
        {
            Guard.NotNull(hex, "hex");
            Guard.Requires(hex.Length % 2 == 0, "hex", "hex text must have an even number of digits");

            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return bytes;
        }

        public static byte[] ConcatByteArrays(this byte[] first, byte[] second)
        {
            Guard.NotNull(first, "first");
            Guard.NotNull(second, "second");

            return first.Concat(second).ToArray();
        }

        /// <summary>
        ///     A salt of the given number of cryptographically random bytes.
        /// </summary>
        public static byte[] PrepareSalt(int length)
        {
            Guard.Requires(length > 0, "length");

            var salt = new byte[length];
            using (var generator = new RNGCryptoServiceProvider())
            {
                generator.GetBytes(salt);
            }

            return salt;
        }

        /// <summary>
        ///     Reads the given number of bytes, or fewer when the stream ends first.
        /// </summary>
        public static byte[] ReadSpecificNumberOfBytes(this Stream stream, long count)
        {
            Guard.NotNull(stream, "stream");
            Guard.Requires(count >= 0, "count");

            var buffer = new byte[count];
            var total = 0;
            int read;
            while (total < count && (read = stream.Read(buffer, total, (int)(count - total))) > 0)
            {
                total += read;
            }

            if (total < count)
            {
                Array.Resize(ref buffer, total);
            }

            return buffer;
        }
    }
}
