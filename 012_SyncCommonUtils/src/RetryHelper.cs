using System;
using System.Collections.Generic;
using System.Threading;

namespace Sync.Common.Utils
{
    public static class RetryHelper
    {
        /// <summary>
        /// Invokes the function up to <paramref name="attempts"/> times, waiting <paramref name="delay"/> between attempts,
        /// as long as it fails with exceptions that <paramref name="shouldRetry"/> accepts; other exceptions pass through.
        /// When all attempts fail, throws a RetryAmountExceededException holding every failure.
        /// </summary>
        public static T InvokeWithRetry<T>(Func<T> function, int attempts, TimeSpan delay, Func<Exception, bool> shouldRetry)
        {
            var exceptions = new List<Exception>();
            while (true)
            {
                try
                {
                    return function();
                }
                catch (Exception exception) when (shouldRetry(exception))
                {
                    exceptions.Add(exception);
                    if (exceptions.Count >= attempts)
                    {
                        throw new RetryAmountExceededException(exceptions);
                    }

                    Thread.Sleep(delay);
                }
            }
        }
    }
}
