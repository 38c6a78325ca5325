/*
 * Encrypts strings under a password. PBKDF2 (Rfc2898DeriveBytes) stretches the password into a key
 * sized for the algorithm the factory supplies; the UTF-16 text then passes through a
 * CryptoStream, and the ciphertext comes back as hex. The key and IV depend only on the password
 * and the algorithm's sizes, so Decrypt rebuilds them exactly and nothing besides the hex text
 * needs to be stored. Each call creates its own algorithm instance, so no state is shared between
 * calls.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.Cryptography.Impl
{
    public class SymmetricEncryptor : ISymmetricEncryptor
    {
        private readonly ISymmetricAlgorithmFactory algorithmFactory;

        public SymmetricEncryptor(ISymmetricAlgorithmFactory algorithmFactory)
        {
            Guard.NotNull(algorithmFactory, "algorithmFactory");
            this.algorithmFactory = algorithmFactory;
        }

        public string Decrypt(string encryptedData, string password)
        {
            Guard.NotNull(encryptedData, "encryptedData");
            Guard.NotNull(password, "password");

            return InternalDecrypt(ByteEncoder.DecodeBytes(encryptedData), password);
        }

        public string Encrypt(string data, string password)
        {
            Guard.NotNull(data, "data");
            Guard.NotNull(password, "password");

            return ByteEncoder.EncodeBytes(InternalEncrypt(Encoding.Unicode.GetBytes(data), password));
        }

        private static byte[] GetInitVector(SymmetricAlgorithm algorithm)
        {
            // Builds a zeroed array one block long; AES's 128-bit block gives 16 bytes. Both
            // directions build it the same way, so they match.
            return new byte[algorithm.BlockSize/8];
        }

        private static byte[] GetKey(SymmetricAlgorithm algorithm, string password)
        {
            // The salt is fixed rather than random, so the same password always derives the same
            // key, which Decrypt relies on.
            var keyDerivation = new Rfc2898DeriveBytes(password, GetSalt());
            // KeySize is in bits, so AES's default of 256 gives 32 key bytes.
            return keyDerivation.GetBytes(algorithm.KeySize/8);
        }

        private static byte[] GetSalt()
        {
            var salt = new byte[8];
            for (var i = 0; i < salt.Length; i++)
            {
                // Byte i is (8 - i) * 3, giving 24, 21, 18, 15, 12, 9, 6, 3.
                salt[i] = (byte) ((salt.Length - i)*3);
            }

            return salt;
        }

        private string InternalDecrypt(byte[] data, string password)
        {
            var algorithm = algorithmFactory.CreateSymmetricAlgorithm();

            // A wrong password usually surfaces as a CryptographicException from ReadToEnd when
            // the padding check fails.
            var decryptor = algorithm.CreateDecryptor(GetKey(algorithm, password), GetInitVector(algorithm));
            using (var memoryStream = new MemoryStream(data))
            {
                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                {
                    using (var reader = new StreamReader(cryptoStream, Encoding.Unicode))
                    {
                        // Decodes as UTF-16 to mirror Encoding.Unicode in Encrypt.
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        private byte[] InternalEncrypt(byte[] data, string password)
        {
            var algorithm = algorithmFactory.CreateSymmetricAlgorithm();

            var encryptor = algorithm.CreateEncryptor(GetKey(algorithm, password), GetInitVector(algorithm));
            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(data, 0, data.Length);
                    // Writes the padded last block; ToArray must come after it, or the output
                    // would lack that final block.
                    cryptoStream.FlushFinalBlock();

                    return memoryStream.ToArray();
                }
            }
        }
    }
}
