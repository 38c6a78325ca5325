/*
 * Provides minus one millisecond, the TimeSpan .NET waits treat as infinite.
 */
using System;

namespace Sync.Common.Utils
{
    public static class TimeSpans
    {
        public static TimeSpan Infinite
        {
            get { return TimeSpan.FromMilliseconds(-1); }
        }
    }
}
