using System.IO;
using System.Threading;

namespace Sync.Common.Utils.Extensions
{
    public static class StreamExtensions
    {
        private const int BufferSize = 81920;

        /// <summary>
        /// Copies the stream to the destination, stopping with OperationCanceledException when the token is cancelled.
        /// </summary>
        public static void CopyTo(this Stream source, Stream destination, CancellationToken cancellationToken)
        {
            var buffer = new byte[BufferSize];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                destination.Write(buffer, 0, read);
            }
        }
    }
}
