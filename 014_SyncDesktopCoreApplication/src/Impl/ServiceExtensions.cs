/*
 * Extension methods that start, stop, suspend or resume any IService by passing the matching
 * ServiceControlAction to that action's Execute method. Each one defaults to ErrorMode.Throw, and
 * a caller can pass another ErrorMode instead.
 */
using Sync.Desktop.Core.Common.Services;

namespace Sync.Desktop.Core.Application.Impl
{
    public static class ServiceExtensions
    {
        public static void Start(this IService service, ErrorMode errorMode = ErrorMode.Throw)
        {
            ExecuteServiceControlAction(service, ServiceControlAction.Start, errorMode);
        }

        public static void Stop(this IService service, ErrorMode errorMode = ErrorMode.Throw)
        {
            ExecuteServiceControlAction(service, ServiceControlAction.Stop, errorMode);
        }

        public static void Suspend(this IService service, ErrorMode errorMode = ErrorMode.Throw)
        {
            ExecuteServiceControlAction(service, ServiceControlAction.Suspend, errorMode);
        }

        public static void Resume(this IService service, ErrorMode errorMode = ErrorMode.Throw)
        {
            ExecuteServiceControlAction(service, ServiceControlAction.Resume, errorMode);
        }
        /// <summary>
        /// All four public methods funnel through here, and the caller's error mode is passed on
        /// unchanged.
        /// </summary>
        private static void ExecuteServiceControlAction(this IService service, ServiceControlAction action, ErrorMode errorMode = ErrorMode.Throw)
        {
            action.Execute(service, errorMode);
        }
    }
}
