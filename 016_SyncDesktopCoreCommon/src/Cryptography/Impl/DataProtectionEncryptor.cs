/*
 * Encrypts strings with Windows DPAPI bound to the current user account, using the password only
 * as optional extra entropy, and returns the protected bytes as hex. Decrypt runs the same steps
 * in reverse: hex to bytes, unprotect, then UTF-16 decode. Only the same user account supplying
 * the same password can read the data back.
 */
using System.Security.Cryptography;
using System.Text;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.Cryptography.Impl
{
    public class DataProtectionEncryptor : ISymmetricEncryptor
    {
        public string Decrypt(string encryptedData, string password)
        {
            Guard.NotNull(encryptedData, "encryptedData");
            Guard.NotNull(password, "password");

            var data = ByteEncoder.DecodeBytes(encryptedData);
            byte[] passwordBytes = null;

            // An empty password gives null entropy, just as in Encrypt, so data protected with ""
            // also unprotects with "".
            if (!string.IsNullOrEmpty(password))
            {
                passwordBytes = Encoding.Unicode.GetBytes(password);
            }

            var decryptedData = ProtectedData.Unprotect(data, passwordBytes, DataProtectionScope.CurrentUser);
            return Encoding.Unicode.GetString(decryptedData);
        }

        public string Encrypt(string data, string password)
        {
            Guard.NotNull(data, "data");
            Guard.NotNull(password, "password");

            // The text is encoded as UTF-16 here and decoded as UTF-16 in Decrypt; changing one
            // without the other corrupts round trips.
            var dataBytes = Encoding.Unicode.GetBytes(data);
            byte[] passwordBytes = null;

            if (!string.IsNullOrEmpty(password))
            {
                passwordBytes = Encoding.Unicode.GetBytes(password);
            }

            var encryptedData = ProtectedData.Protect(dataBytes, passwordBytes, DataProtectionScope.CurrentUser);
            return ByteEncoder.EncodeBytes(encryptedData);
        }
    }
}
