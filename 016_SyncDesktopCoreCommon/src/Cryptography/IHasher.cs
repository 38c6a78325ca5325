/*
 * Declares two ways to hash a stream: to a string, or to a FileHash while honouring a cancellation
 * token.
 */
using System.IO;
using System.Threading;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Common.Cryptography
{
    public interface IHasher
    {
        string ComputeHash(Stream stream);

        FileHash ComputeHash(Stream stream, CancellationToken cancellationToken);
    }
}
