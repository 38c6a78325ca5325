/*
 * Polling helpers that call a condition repeatedly on the current thread, sleeping between checks,
 * and return true as soon as it holds. The three overloads differ in how they bound the wait: by
 * elapsed wall-clock time, by a count derived from total time and step, or by a try count with a
 * growing delay.
 */
using System;
using System.Threading;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;


namespace Sync.Desktop.Core.Common.Threading
{
    public static class Wait
    {
        #region Methods
        public static bool Until(Func<bool> condition, TimeSpan timeout)
        {
            Guard.NotNull(condition, "condition");

            // Uses wall-clock time, so a change to the system clock can lengthen or shorten the
            // wait.
            DateTime stopTime = DateTime.Now + timeout;

            while (DateTime.Now < stopTime)
            {
                if (condition())
                {
                    return true;
                }

                Thread.Sleep(10);
            }

            // One last check after the deadline, so a condition that became true during the final
            // sleep is still reported.
            return condition();
        }

        public static bool Until(Func<bool> condition, TimeSpan waitStep, TimeSpan waitTime)
        {
            Guard.NotNull(condition, "condition");

            // The try count is rounded: a waitTime of 1 s with a waitStep of 300 ms gives 3.33, so
            // 3 checks; a waitTime shorter than half a step gives 0 checks and returns false
            // without calling the condition.
            int n = (int) Math.Round(waitTime.TotalMilliseconds/waitStep.TotalMilliseconds);

            for (int i = 0; i < n; i++)
            {
                if (condition())
                {
                    return true;
                }

                Thread.Sleep(waitStep);
            }

            return false;
        }

        public static bool Until(Func<bool> condition, int maxTries, TimeSpan recheckDelay,
            int recheckDelayMultiplier = 1)
        {
            Guard.NotNull(condition, "condition");
            Guard.Requires(maxTries > 0, "maxTries");
            Guard.Requires(recheckDelay >= TimeSpan.Zero, "recheckDelay", "recheckDelay >= TimeSpan.Zero");
            Guard.Requires(recheckDelayMultiplier > 0, "recheckDelayMultiplier");

            // With maxTries 3 there are at most 3 checks and 2 sleeps; the early return below
            // avoids sleeping after the last check.
            for (int i = 0; i < maxTries; i++)
            {
                if (condition())
                {
                    return true;
                }

                if (i >= maxTries - 1)
                {
                    return false;
                }

                Thread.Sleep(recheckDelay);
                // The delay for the next round is passed through MultiplyBy with
                // recheckDelayMultiplier; the default of 1 is meant to keep it unchanged.
                recheckDelay = recheckDelay.MultiplyBy(recheckDelayMultiplier);
            }

            return false;
        }
        #endregion
    }
}
