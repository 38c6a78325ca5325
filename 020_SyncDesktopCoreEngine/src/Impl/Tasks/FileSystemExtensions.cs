/*
 * Hashes a file by opening it read-only through the file-system abstraction and passing the stream
 * and cancellation token to the supplied hasher.
 */
using System.IO;
using System.Threading;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.Cryptography;
using Sync.Desktop.Core.Common.IO;

namespace Sync.Desktop.Core.Engine.Impl.Tasks
{
    internal static class FileSystemExtensions
    {
        public static FileHash CalculateFileHash(this IFileSystem fileSystem, string filePath, IHasher hasher, CancellationToken cancellationToken)
        {
            // Sharing lets other readers and deleters open the file during hashing, and the using
            // block disposes the stream even on an exception.
            using (Stream readStream = fileSystem.OpenFile(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
            {
                return hasher.ComputeHash(readStream, cancellationToken);
            }
        }
    }
}
