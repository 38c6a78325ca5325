/*
 * Waits out a span of time as measured by the given ITimeService; the default token never cancels.
 */
using System;
using System.Threading;

namespace Sync.Desktop.Core.Common.Time
{
    public interface IAwaiter
    {
        void Await(TimeSpan awaitTime, ITimeService timeService, CancellationToken cancellationToken = new CancellationToken());
    }
}
