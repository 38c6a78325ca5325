using System;
using System.Threading;


namespace Sync.Desktop.Core.Common.Threading
{
    public class AtomicDateTime
    {
        private long ticks;

        public AtomicDateTime()
        {
        }

        public AtomicDateTime(DateTime value)
        {
            Value = value;
        }

        public DateTime Value
        {
            get => new DateTime(Interlocked.Read(ref ticks));
            set => Interlocked.Exchange(ref ticks, value.Ticks);
        }
    }
}
