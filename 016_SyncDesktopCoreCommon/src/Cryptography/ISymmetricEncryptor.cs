/*
 * Encrypts a string to text under a password, and decrypts that text back.
 */
namespace Sync.Desktop.Core.Common.Cryptography
{
    public interface ISymmetricEncryptor
    {
        string Decrypt(string encryptedData, string password);

        string Encrypt(string data, string password);
    }
}
