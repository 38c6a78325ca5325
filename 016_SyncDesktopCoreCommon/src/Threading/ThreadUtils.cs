/*
 * Runs an action on a new thread and waits for it to finish, up to waitTimeout. With a debugger
 * attached it waits without limit, so stepping through the action does not cause a
 * TimeoutException.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Sync.Desktop.Core.Common.Threading
{

    public static class ThreadUtils
    {
        public static void RunAndWait(ThreadStart action, TimeSpan waitTimeout)
        {
            var thread = new Thread(action);
            thread.Start();

            if (Debugger.IsAttached)
            {
                thread.Join();
            }
            else if (!thread.Join(waitTimeout))
            {
                // The thread is not stopped here and keeps running after the exception is thrown.
                throw new TimeoutException();
            }
        }

    }
}
