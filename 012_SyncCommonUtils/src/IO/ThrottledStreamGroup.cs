using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Sync.Common.Utils.IO
{
    /// <summary>
    /// Streams that share one speed limit: together they read or write at most SpeedLimit bytes a second.
    /// </summary>
    public class ThrottledStreamGroup
    {
        private readonly object syncRoot = new object();
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private long windowStart;
        private long bytesInWindow;

        /// <summary>
        /// Gets or sets the limit in bytes a second; 0 means no limit.
        /// </summary>
        public int SpeedLimit { get; set; }

        /// <summary>
        /// Wraps the stream so that its reads and writes count against the limit of the group.
        /// </summary>
        public Stream CreateThrottledStream(Stream stream)
        {
            return new ThrottledStream(stream, this);
        }

        /// <summary>
        /// Counts the bytes and waits as long as the group is ahead of its limit.
        /// </summary>
        internal void Throttle(int count)
        {
            long delay;
            lock (this.syncRoot)
            {
                var limit = this.SpeedLimit;
                if (limit <= 0 || count <= 0)
                    return;

                var now = this.stopwatch.ElapsedMilliseconds;
                if (now - this.windowStart >= 1000)
                {
                    this.windowStart = now;
                    this.bytesInWindow = 0;
                }

                this.bytesInWindow += count;
                delay = this.windowStart + this.bytesInWindow * 1000 / limit - now;
            }

            if (delay > 0)
                Thread.Sleep(TimeSpan.FromMilliseconds(delay));
        }
    }
}
