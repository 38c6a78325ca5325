/*
 * Holds a DateTime in a long so reads and writes are single atomic 64-bit operations, even in
 * 32-bit processes where plain long access can tear.
 */
using System;
using System.Threading;


namespace Sync.Desktop.Core.Common.Threading
{
    public class AtomicDateTime
    {
        private long binaryValue;

        public AtomicDateTime()
        {
        }

        public AtomicDateTime(DateTime value)
        {
            Value = value;
        }

        public DateTime Value
        {
            get => DateTime.FromBinary(Interlocked.Read(ref binaryValue));
            // ToBinary keeps the DateTime's Kind, so FromBinary on read restores Local, Utc or
            // Unspecified as written.
            set => Interlocked.Exchange(ref binaryValue, value.ToBinary());
        }
    }
}
