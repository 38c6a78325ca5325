/*
 * Runs a function and returns its result. Any exception is logged at Debug level and replaced by
 * errorValue, which defaults to default(T).
 */
using NLog;

namespace Sync.Common.Utils
{
    using System;

    public static class Try
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static T Get<T>(Func<T> func, T errorValue = default(T))
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                Logger.Debug(e, "Cannot get value");
                return errorValue;
            }
        }
    }
}
