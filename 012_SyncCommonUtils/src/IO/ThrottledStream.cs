/*
 * Wraps a stream so that its reads and writes count against a shared group limit, while seeking,
 * length and flushing pass straight to the wrapped stream. Reads report the bytes actually read,
 * after the read, since that count is not known before it. Writes report the requested count
 * before writing, so the wait happens before data reaches the wrapped stream. Several wrappers can
 * share one group, and the group's lock makes their byte counts add up in one window.
 */
using System.IO;
using Sync.Common.Contracts;

namespace Sync.Common.Utils.IO
{
    /// <summary>
    /// Stream whose reads and writes are slowed down to the speed limit of its group.
    /// </summary>
    internal class ThrottledStream : Stream
    {
        private readonly Stream innerStream;
        private readonly ThrottledStreamGroup group;

        public ThrottledStream(Stream innerStream, ThrottledStreamGroup group)
        {
            Guard.NotNull(innerStream, "innerStream");
            Guard.NotNull(group, "group");

            this.innerStream = innerStream;
            this.group = group;
        }

        public override bool CanRead
        {
            get { return this.innerStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return this.innerStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return this.innerStream.CanWrite; }
        }

        public override long Length
        {
            get { return this.innerStream.Length; }
        }

        public override long Position
        {
            get { return this.innerStream.Position; }
            set { this.innerStream.Position = value; }
        }

        public override void Flush()
        {
            this.innerStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = this.innerStream.Read(buffer, offset, count);
            // A read that returns 0 at the end of the stream causes no wait, as the group ignores
            // counts of zero.
            this.group.Throttle(read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.group.Throttle(count);
            this.innerStream.Write(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.innerStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.innerStream.SetLength(value);
        }
    }
}
