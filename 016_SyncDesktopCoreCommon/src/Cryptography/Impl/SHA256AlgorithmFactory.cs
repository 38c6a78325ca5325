/*
 * Supplies a new SHA-256 instance on each call, so Hasher digests are 32 bytes, or 64 hex
 * characters.
 */
using System.Security.Cryptography;

namespace Sync.Desktop.Core.Common.Cryptography.Impl
{
    public class Sha256AlgorithmFactory : IHashAlgorithmFactory
    {
        public HashAlgorithm GetHashAlgorithm()
        {
            return SHA256.Create();
        }
    }
}
