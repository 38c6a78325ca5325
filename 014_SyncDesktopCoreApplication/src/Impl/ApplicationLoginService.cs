/*
 * Turns the event-driven login of IApplicationService into a task. LoginAsync subscribes to
 * LoginFailed and StateChanged, runs the blocking Login call on another thread, and completes a
 * TaskCompletionSource from whichever happens first: a login-failure event, a change to the Logged
 * substate, cancellation, or a fault or cancellation of the background call. Every path
 * unsubscribes both handlers before completing the task. Because the TrySet calls are used, only
 * the first outcome takes effect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class ApplicationLoginService : IApplicationLoginService
    {
        private readonly IApplicationService applicationService;

        public ApplicationLoginService(IApplicationService applicationService)
        {
            this.applicationService = applicationService;
        }

        public Task<ApplicationLoginResult> LoginAsync(PodConfigurationKey podConfigurationKey, Credentials credentials, bool isSetupInProgress, UnifiedLoginExternalUrls unifiedLoginExternalUrls, CancellationToken cancellationToken = default)
        {
            Guard.NotNull(podConfigurationKey, "podConfigurationKey");
            Guard.NotNull(credentials, "credentials");
            Guard.NotNull(unifiedLoginExternalUrls, "unifiedLoginExternalUrls");

            if (this.applicationService.StateInfo.State != ApplicationState.Registering && this.applicationService.StateInfo.Substate != ApplicationSubstate.WaitingForCredentials)
            {
                throw new InvalidOperationException($"Application should be in state {ApplicationState.Registering}/{ApplicationSubstate.WaitingForCredentials}");
            }

            var taskCompletionSource = new TaskCompletionSource<ApplicationLoginResult>();

            // A token that is already cancelled yields a cancelled task without subscribing or
            // starting the login.
            if (cancellationToken.IsCancellationRequested)
            {
                taskCompletionSource.SetCanceled();
                return taskCompletionSource.Task;
            }

            // The handlers start as null so the subscribe and unsubscribe lambdas can capture
            // these variables; both are assigned below, before subscribeAction runs.
            EventHandler<LoginFailedEventArgs> applicationServiceOnLoginFailed = null;
            EventHandler<Common.StateMachine.StateChangedEventArgs<ApplicationStateInfo>> applicationServiceOnStateChanged = null;

            Action subscribeAction = () =>
            {
                this.applicationService.LoginFailed += applicationServiceOnLoginFailed;
                this.applicationService.StateChanged += applicationServiceOnStateChanged;
            };

            Action unsubscribeAction = () =>
            {
                this.applicationService.LoginFailed -= applicationServiceOnLoginFailed;
                this.applicationService.StateChanged -= applicationServiceOnStateChanged;
            };

            applicationServiceOnLoginFailed = (_, args) =>
            {
                unsubscribeAction();
                taskCompletionSource.TrySetResult(ApplicationLoginResult.Fail(args.Error));
            };

            // Other state changes are ignored; only reaching the Logged substate counts as
            // success.
            applicationServiceOnStateChanged = (_, args) =>
            {
                if (args.NewState.Substate == ApplicationSubstate.Logged)
                {
                    unsubscribeAction();
                    taskCompletionSource.TrySetResult(ApplicationLoginResult.Success());
                }
            };

            cancellationToken.Register(() =>
            {
                unsubscribeAction();
                taskCompletionSource.TrySetCanceled();
            });

            // Subscribing before the login starts means an early event cannot be missed.
            subscribeAction();

            // A normal return from Login does not complete the task. The continuation runs only
            // when the call faults or is cancelled (NotOnRanToCompletion), so success or failure
            // otherwise comes through the events.
            Task.Factory.StartOnAnotherThread(() =>
            {
                this.applicationService.Login(podConfigurationKey, credentials, isSetupInProgress, unifiedLoginExternalUrls);
            }, cancellationToken).ContinueWith(t =>
            {
                unsubscribeAction();

                if (t.IsFaulted)
                {
                    // The faulted task holds an AggregateException, so its inner exception is what
                    // the caller receives.
                    taskCompletionSource.TrySetException(t.Exception.InnerException);
                    return;
                }

                if (t.IsCanceled)
                {
                    taskCompletionSource.TrySetCanceled();
                }
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);

            return taskCompletionSource.Task;
        }
    }
}
