/*
 * Raises events through a handler passed in as a value, doing nothing when there are no
 * subscribers, and turns an event into a Task. The handler-first overloads forward to the
 * sender-first ones, which hold the null check.
 */
using System;
using System.Threading.Tasks;

namespace Sync.Common.Utils.Extensions
{
    /// <summary>
    /// Raises events whose handlers may be null (no subscribers).
    /// </summary>
    public static class EventHandlerExtensions
    {
        public static void RaiseEvent(this object sender, EventHandler handler)
        {
            sender.RaiseEvent(handler, EventArgs.Empty);
        }

        public static void RaiseEvent(this object sender, EventHandler handler, EventArgs args)
        {
            // The handler is a parameter copy, so it cannot become null between this check and the
            // call.
            if (handler != null)
                handler(sender, args);
        }

        public static void RaiseEvent<TEventArgs>(this object sender, EventHandler<TEventArgs> handler, TEventArgs args)
        {
            if (handler != null)
                handler(sender, args);
        }

        public static void RaiseEvent(this EventHandler handler, object sender)
        {
            sender.RaiseEvent(handler, EventArgs.Empty);
        }

        public static void RaiseEvent<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs args)
        {
            sender.RaiseEvent(handler, args);
        }
        /// <summary>
        /// Subscribes a handler and completes when an event meets the stop condition; then unsubscribes it.
        /// </summary>
        public static Task ObserveEventAsync<TEventArgs>(this object source, Action<EventHandler<TEventArgs>> subscribe, Action<EventHandler<TEventArgs>> unsubscribe, Func<object, TEventArgs, bool> stopCondition)
        {
            var completion = new TaskCompletionSource<object>();
            EventHandler<TEventArgs> handler = null;
            // Assigned after its declaration so the lambda can refer to itself when unsubscribing.
            handler = (sender, args) =>
            {
                try
                {
                    if (!stopCondition(sender, args))
                        return;

                    unsubscribe(handler);
                    // TrySetResult and TrySetException leave the task unchanged if an earlier
                    // raise already completed it.
                    completion.TrySetResult(null);
                }
                catch (Exception exception)
                {
                    // A throwing stop condition also ends the observation and passes its exception
                    // to the task.
                    unsubscribe(handler);
                    completion.TrySetException(exception);
                }
            };

            // An event raised during subscribe can already complete the task before it is
            // returned.
            subscribe(handler);
            return completion.Task;
        }
    }
}
