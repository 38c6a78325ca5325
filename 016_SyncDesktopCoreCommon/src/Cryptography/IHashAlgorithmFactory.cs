/*
 * Creates the HashAlgorithm that Hasher uses; Hasher disposes each instance after one hash.
 */
using System.Security.Cryptography;

namespace Sync.Desktop.Core.Common.Cryptography
{
    public interface IHashAlgorithmFactory
    {
        HashAlgorithm GetHashAlgorithm();
    }
}
