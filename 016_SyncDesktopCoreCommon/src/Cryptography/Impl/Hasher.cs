/*
 * Hashes streams with an algorithm taken fresh from the factory on each call and disposed
 * afterwards. The string overload lets the algorithm read the whole stream in one call and
 * hex-encodes the digest. The FileHash overload reads the stream itself in chunks, checks the
 * cancellation token before every read, and wraps the finished digest in a FileHash.
 */
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Common.Cryptography.Impl
{
    public class Hasher : IHasher
    {
        /// <summary>
        /// The chunk size for the cancellable overload; a cancellation request is noticed at the
        /// latest one chunk after it is made.
        /// </summary>
        private const int BufferSize = 4096;
        private readonly IHashAlgorithmFactory algorithmFactory;

        public Hasher(IHashAlgorithmFactory algorithmFactory)
        {
            Guard.NotNull(algorithmFactory, "algorithmFactory");
            this.algorithmFactory = algorithmFactory;
        }

        public string ComputeHash(Stream stream)
        {
            Guard.NotNull(stream, "stream");
            using (var algorithm = algorithmFactory.GetHashAlgorithm())
            {
                return ByteEncoder.EncodeBytes(algorithm.ComputeHash(stream));
            }
        }

        public FileHash ComputeHash(Stream stream, CancellationToken cancellationToken)
        {
            Guard.NotNull(stream, "stream");
            using (var algorithm = algorithmFactory.GetHashAlgorithm())
            {
                int read;
                do
                {
                    // Throws OperationCanceledException before a read, which leaves the stream
                    // partly consumed.
                    cancellationToken.ThrowIfCancellationRequested();
                    var buffer = new byte[BufferSize];
                    read = stream.Read(buffer, 0, BufferSize);
                    if (read > 0)
                    {
                        algorithm.TransformBlock(buffer, 0, read, null, 0);
                    }
                    else
                    {
                        // A zero-byte read marks the end of the stream, and finishing with an
                        // empty final block is what makes algorithm.Hash readable. An empty stream
                        // comes straight here and yields the hash of no data.
                        algorithm.TransformFinalBlock(buffer, 0, 0);
                    }
                } while (read > 0);

                return new FileHash(algorithm.Hash);
            }
        }
    }
}
