/*
 * Supplies a new AES instance, with the platform's default key size and cipher mode, on every
 * call.
 */
using System.Security.Cryptography;

namespace Sync.Desktop.Core.Common.Cryptography.Impl
{
    public class AesAlgorithmFactory : ISymmetricAlgorithmFactory
    {
        public SymmetricAlgorithm CreateSymmetricAlgorithm()
        {
            return Aes.Create();
        }
    }
}
