using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sync.Common.Utils.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Waits for the task and rethrows its own exception (not wrapped in an AggregateException).
        /// </summary>
        public static void Await(this Task task)
        {
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits for the task and returns its result; rethrows its own exception (not wrapped in an AggregateException).
        /// </summary>
        public static T Await<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Starts the action on a thread of its own rather than on a thread of the pool.
        /// </summary>
        public static Task StartOnAnotherThread(this TaskFactory factory, Action action)
        {
            return factory.StartOnAnotherThread(action, CancellationToken.None);
        }

        public static Task StartOnAnotherThread(this TaskFactory factory, Action action, CancellationToken cancellationToken)
        {
            return factory.StartNew(action, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public static Task StartOnAnotherThread(this TaskFactory factory, Action action, TaskCreationOptions options, CancellationToken cancellationToken)
        {
            return factory.StartNew(action, cancellationToken, options | TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public static Task<TResult> StartOnAnotherThread<TResult>(this TaskFactory factory, Func<TResult> function)
        {
            return factory.StartOnAnotherThread(function, CancellationToken.None);
        }

        public static Task<TResult> StartOnAnotherThread<TResult>(this TaskFactory factory, Func<TResult> function, CancellationToken cancellationToken)
        {
            return factory.StartNew(function, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }
}
