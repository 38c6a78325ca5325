using System;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Services;

namespace Sync.Desktop.Core.Application.Impl
{
    /// <summary>
    /// Describes actions which can be applied to <see cref="IService"/>.
    /// </summary>
    public class ServiceControlAction
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static readonly ServiceControlAction Start = new ServiceControlAction( s => s.Start(), "Cannot start service '{0}'.");
        public static readonly ServiceControlAction Suspend = new ServiceControlAction(s => s.Suspend(), "Cannot suspend service '{0}'.");
        public static readonly ServiceControlAction Resume = new ServiceControlAction(s => s.Resume(), "Cannot resume service '{0}'.");
        public static readonly ServiceControlAction Stop = new ServiceControlAction(s => s.Stop(), "Cannot stop service '{0}'.");


        private readonly Action<IService> action;
        private readonly string errorMessageTemplate;


        /// <summary>
        /// Initializes action.
        /// </summary>
        /// <param name="action">Action which will be executed on service passed to <see cref="Execute"/> method.</param>
        /// <param name="errorMessageTemplate">Template message to use in case logging <see cref="ErrorMode"/> is in use.</param>
        public ServiceControlAction(Action<IService> action, string errorMessageTemplate)
        {
            Guard.NotNull(action, "action");
            Guard.NotNullOrEmpty(errorMessageTemplate, "errorMessageTemplate");

            this.action = action;
            this.errorMessageTemplate = errorMessageTemplate;
        }

        /// <summary>
        /// Executes action on service.
        /// </summary>
        /// <param name="service">Service on which action will be executed.</param>
        /// <param name="errorMode">Way of error handling .</param>
        public void Execute(IService service, ErrorMode errorMode)
        {
            Guard.NotNull(service, "service");

            try
            {
                action(service);
            }
            catch (StopException)
            {
                throw;
            }
            catch (Exception ex)
            {
                switch (errorMode)
                {
                    case ErrorMode.Throw:
                        throw;
                    case ErrorMode.Log:
                        Logger.Error(ex, string.Format(errorMessageTemplate, service.DisplayName));
                        break;
                }
            }
        }
    }
}
