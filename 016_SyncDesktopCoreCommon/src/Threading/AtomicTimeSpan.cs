/*
 * Holds a TimeSpan as its tick count in a long, read and written with Interlocked so values never
 * tear across threads.
 */
using System;
using System.Threading;

namespace Sync.Desktop.Core.Common.Threading
{
    public class AtomicTimeSpan
    {
        private long ticks;

        public AtomicTimeSpan()
        {
        }

        public AtomicTimeSpan(TimeSpan value)
        {
            Value = value;
        }

        public TimeSpan Value
        {
            // A new instance reads as TimeSpan.Zero until Value is set.
            get => new TimeSpan(Interlocked.Read(ref ticks));
            set => Interlocked.Exchange(ref ticks, value.Ticks);
        }
    }
}
