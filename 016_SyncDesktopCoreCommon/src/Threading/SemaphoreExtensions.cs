/*
 * Acquires a SemaphoreSlim several times, blocking until all count slots are taken one by one; a
 * count of zero or less returns at once.
 */
using System.Threading;

namespace Sync.Desktop.Core.Common.Threading
{
    public static class SemaphoreExtensions
    {
        public static void WaitMany(this SemaphoreSlim semaphore, int count)
        {
            for (int i = 0; i < count; i++)
            {
                semaphore.Wait();
            }
        }
    }
}
