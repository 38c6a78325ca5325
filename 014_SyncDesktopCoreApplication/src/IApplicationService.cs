/*
 * An application contract that joins lifecycle calls, sync toggling, state reporting through
 * StateChanged and StateInfo, version data, and queries for progress, web URLs and schedule policy
 * rules. Login returns nothing, unlike IApplicationLoginService.LoginAsync, and it sits beside a
 * LoginFailed event.
 */
using System;
using Sync.Common.Entities;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.Policies.Rules;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.StateMachine;
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Application
{
    public interface IApplicationService
    {
        /// <summary>
        /// The event arguments are typed on ApplicationStateInfo, the same type that StateInfo
        /// returns.
        /// </summary>
        event EventHandler<StateChangedEventArgs<ApplicationStateInfo>> StateChanged;

        ApplicationStateInfo StateInfo { get; }

        bool IsSyncing { get; }

        Version Version { get; }

        string VersionWithBuildConfiguration { get; }

        void EnableSync();

        void DisableSync();

        void Start();

        void Stop();

        event EventHandler<LoginFailedEventArgs> LoginFailed;

        void Login(PodConfigurationKey podConfigurationKey, Credentials credentials, bool isSetupInProgress, UnifiedLoginExternalUrls unifiedLoginExternalUrls);

        event EventHandler<SelfDiagnosticCompletedEventArgs> SelfDiagnosticCompleted;

        SyncProgress GetSyncProgress();

        Uri GetBrowseSyncFolderUrl();

        Uri GetShowFeedbackFormUrl();

        /// <summary>
        /// This has the same signature as IWebCommandManager.GetWebCommandUrl.
        /// </summary>
        Uri GetWebCommandUrl(WebCommand command);

        SchedulePolicyRuleSet GetSchedulePolicyRuleSet(PolicyType policyType);
    }
}
