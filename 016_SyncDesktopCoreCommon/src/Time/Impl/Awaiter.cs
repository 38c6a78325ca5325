/*
 * Blocks the calling thread until a given span of the time service's time has passed, polling
 * every 100 ms and honouring cancellation.
 */
using System;
using System.Threading;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.Time.Impl
{

    public class Awaiter : IAwaiter
    {
        public void Await(TimeSpan awaitTime, ITimeService timeService, CancellationToken cancellationToken)
        {
            Guard.NotNull(timeService, "timeService");

            // The deadline is measured on the time service, not the wall clock, so it follows that
            // service's view of elapsed time.
            TimeSpan endTime = timeService.GetCurrentTime() + awaitTime;

            while (timeService.GetCurrentTime() < endTime)
            {
                // Cancellation is checked once per loop, so it is noticed within about 100 ms; a
                // zero or negative awaitTime returns without checking it.
                cancellationToken.ThrowIfCancellationRequested();
                Thread.Sleep(100);
            }
        }
    }
}
