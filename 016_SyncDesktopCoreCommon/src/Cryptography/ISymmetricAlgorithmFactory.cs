/*
 * Creates the SymmetricAlgorithm that SymmetricEncryptor builds a fresh key and IV for on every
 * call.
 */
using System.Security.Cryptography;

namespace Sync.Desktop.Core.Common.Cryptography
{
    public interface ISymmetricAlgorithmFactory
    {
        SymmetricAlgorithm CreateSymmetricAlgorithm();
    }
}
