/*
 * Supplies the current time as a TimeSpan, so callers can substitute their own clock.
 */
using System;

namespace Sync.Desktop.Core.Common.Time
{
    public interface ITimeService
    {
        TimeSpan GetCurrentTime();
    }
}
