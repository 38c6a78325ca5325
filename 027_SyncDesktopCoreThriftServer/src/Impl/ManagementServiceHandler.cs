/*
 * Implements the management service of the Thrift API by forwarding each call to a processor
 * looked up by interface, such as the login service, the configuration manager, the shutdown
 * manager or the diagnostic report creator. Every call goes through the base Invoke wrappers, so
 * failures are logged and turned into Thrift exceptions. AutoMapper converts between generated
 * Thrift types and core types in both directions. Most calls run synchronously. Shutdown, restart
 * and the four unlink variants run through InvokeAsync, so the call returns without waiting for
 * the application to stop.
 */
namespace Sync.Desktop.Core.Thrift.Server.Impl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using AutoMapper;

    using Sync.Common.Entities;
    using Sync.Common.Entities.Policies;
    using Sync.Common.Entities.Policies.Rules;
    using Sync.Common.Utils;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Application;
    using Sync.Desktop.Core.Application.Entities;
    using Sync.Desktop.Core.Common.Diagnostics;
    using Sync.Desktop.Core.Common.SyncIssues;
    using Sync.Desktop.Core.Configuration;
    using Sync.Desktop.Core.Items.SyncIssues;
    using Sync.Desktop.Core.Policies;
    using Sync.Desktop.Core.Storage;
    using Sync.Desktop.Core.Thrift.Common;
    using Sync.Desktop.Core.Thrift.Common.Gen;

    using ClientInfo = Sync.Desktop.Core.Thrift.Common.Gen.ClientInfo;
    using CurrentUserInfo = Sync.Desktop.Core.Thrift.Common.Gen.CurrentUserInfo;
    using UserLoginData = Sync.Desktop.Core.Thrift.Common.Gen.UserLoginData;
    using CurrentUserInfoNotLoadedException = Sync.Desktop.Core.Application.Entities.CurrentUserInfoNotLoadedException;
    using PolicyType = Sync.Common.Entities.Policies.PolicyType;
    using WeblinkLevel = Sync.Common.Entities.Policies.Rules.WeblinkLevel;

    public class ManagementServiceHandler : SyncEngineServiceHandlerBase, IManagementServiceHandler, ManagementService.Iface, ManagementService.ISync
    {
        public ManagementServiceHandler(IManagementServiceHandlerProcessorsProvider processorsProvider)
            : base(processorsProvider)
        {
        }

        #region Extern methods

        public Common.Gen.ApplicationStateInfo getState()
        {
            // The state is read and mapped to the generated type inside Invoke, so a mapping
            // failure is logged and converted like any other failure.
            return Invoke<Application.Entities.ApplicationStateInfo, Common.Gen.ApplicationStateInfo>(() => this.GetProcessor<ISyncEngineApplicationService>().StateInfo);
        }

        public string getUnifiedLoginPageUri(string loginHint)
        {
            // The login hint is passed on unchanged, and the resulting Uri is returned in its
            // string form.
            return Invoke(() => this.GetProcessor<IUnifiedLoginSettingsProvider>().GetLoginPageUri(loginHint).ToString());
        }

        public string getUnifiedLoginRedirectUri()
        {
            return Invoke(() => this.GetProcessor<IUnifiedLoginSettingsProvider>().GetExpectedRedirectUri().ToString());
        }

        public void login(string userName, string password)
        {
            Invoke(
                delegate
                    {
                        // Await blocks on the login task. The pod is chosen by the user's email,
                        // the credentials are the user name and password, and no external login
                        // URLs are supplied.
                        var result = this.GetProcessor<IApplicationLoginService>().LoginAsync(PodConfigurationKey.ByUserEmail(userName), new PasswordCredentials(userName, password), false, new Sync.Desktop.Core.Configuration.UnifiedLoginExternalUrls(new List<Uri>())).Await();
                        // A failed login surfaces as an AuthenticationException that carries the
                        // result's error, which DoInvoke logs and rethrows as a Thrift exception.
                        if (!result.IsSuccess)
                        {
                            throw new Application.Entities.AuthenticationException(result.Error); 
                        }
                    });
        }
        
        public void loginByAccessCode(string podId, string accessCode, Common.Gen.UnifiedLoginExternalUrls unifiedLoginExternalUrls)
        {
            Invoke(
                delegate
                    {
                        // This is the same flow as login, but the pod is chosen by its id, a
                        // one-time access code replaces the password, and the caller's external
                        // login URLs are mapped to the configuration type.
                        var result = this.GetProcessor<IApplicationLoginService>().LoginAsync(PodConfigurationKey.ByPodId(podId), new OneTimeAccessCodeCredentials(accessCode), false, Mapper.Map<Common.Gen.UnifiedLoginExternalUrls, Sync.Desktop.Core.Configuration.UnifiedLoginExternalUrls>(unifiedLoginExternalUrls)).Await();
                        if (!result.IsSuccess)
                        {
                            throw new Application.Entities.AuthenticationException(result.Error);
                        }
                    });
        }

        public void shutdown()
        {
            // InvokeAsync returns before Shutdown runs, so any exception Shutdown throws is logged
            // on the other thread and never reaches this caller.
            InvokeAsync(() => this.GetProcessor<IApplicationShutdownManager>().Shutdown());
        }

        public void restart()
        {
            InvokeAsync(() => this.GetProcessor<IApplicationShutdownManager>().Restart());
        }

        public void unlinkShutdownAndKeepLocalData()
        {
            InvokeAsync(
                delegate
                {
                    // Unlinking must finish before Shutdown. If it throws, the delegate stops
                    // there and Shutdown is not reached.
                    this.GetUnlinker().UnlinkAndKeepLocalData();
                    this.GetProcessor<IApplicationShutdownManager>().Shutdown();
                }
                );
        }

        public void unlinkRestartAndKeepLocalData()
        {
            InvokeAsync(
                delegate
                {
                    // Same order as above, ending in Restart instead of Shutdown.
                    this.GetUnlinker().UnlinkAndKeepLocalData();
                    this.GetProcessor<IApplicationShutdownManager>().Restart();
                }
                );
        }

        public void unlinkShutdownAndRemoveLocalData()
        {
            InvokeAsync(
                delegate
                    {
                        // This needs the removal-capable unlinker, and unlike the keep-data
                        // variants it has no fallback. If that unlinker is not registered, the
                        // lookup fails on the background thread and Shutdown is not called.
                        this.GetProcessor<IUnlinkerWithLocalDataRemoval>().UnlinkAndRemoveLocalData();
                        this.GetProcessor<IApplicationShutdownManager>().Shutdown();
                    }
                );

            
        }

        public void unlinkRestartAndRemoveLocalData()
        {
            InvokeAsync(
                delegate
                    {
                        // Same as above, ending in Restart.
                        this.GetProcessor<IUnlinkerWithLocalDataRemoval>().UnlinkAndRemoveLocalData();
                        this.GetProcessor<IApplicationShutdownManager>().Restart();
                    }
                );
        }

        public UserLoginData getUserLoginData()
        {
            return Invoke(
                () =>
                    {
                        // The list starts empty, so the result always carries a non-null list even
                        // when no configuration, user or URL set is loaded.
                        var result = new UserLoginData
                        {
                            UnifiedLoginExternalUrls = new List<string>()
                        };
                        var configuration = this.GetProcessor<IConfigurationManager>().CurrentConfiguration;
                        if (configuration != null && configuration.User != null && configuration.User.UnifiedLoginExternalUrls != null)
                        {
                            result.UnifiedLoginExternalUrls.AddRange(configuration.User.UnifiedLoginExternalUrls.Urls.Select(url => url.ToString()).ToList());
                        }

                        return result;
                    });
        }

        public ClientInfo getCurrentClientInfo()
        {
            return this.Invoke(
                () =>
                    {
                        var clientInfo = this.GetProcessor<IClientInfoProvider>().GetClientInfo();
                        if (clientInfo != null)
                        {
                            // The id is formatted with "D", which gives 32 hex digits in
                            // hyphen-separated groups of 8-4-4-4-12.
                            return new ClientInfo
                                       {
                                            Id = clientInfo.ID.ToString("D"),
                                            Type = clientInfo.Type,
                                            Version = clientInfo.Version
                                       };
                        }

                        // Missing client info becomes a ClientInfoNotLoadedException, which
                        // DoInvoke turns into a Thrift exception instead of returning null.
                        throw new ClientInfoNotLoadedException();
                    });
        }

        public CurrentUserInfo getCurrentUserInfo()
        {
            return this.Invoke(
                () =>
                {
                    var configurationManager = this.GetProcessor<IConfigurationManager>();
                    // Both a loaded configuration and a user are needed. Otherwise the call fails
                    // with CurrentUserInfoNotLoadedException instead of returning empty fields.
                    if (configurationManager.CurrentConfiguration != null && configurationManager.CurrentConfiguration.User != null)
                    {
                        return new CurrentUserInfo
                        {
                            DisplayName = configurationManager.CurrentConfiguration.User.DisplayName,
                            UserName = configurationManager.CurrentConfiguration.User.UserName
                        };
                    }

                    throw new CurrentUserInfoNotLoadedException();
                });
        }

        public Common.Gen.DiagnosticReportInfo beginCreateAndSendDiagnosticReport()
        {
            // Starts report creation and upload and returns the initial report info at once. The
            // conversion to the generated type runs after Invoke returns, outside its logging and
            // exception mapping.
            return Mapper.Map<Application.Entities.DiagnosticReportInfo, Common.Gen.DiagnosticReportInfo>(
                this.Invoke(
                    () => this.GetProcessor<IAsyncDiagnosticReportCreator>().BeginReportCreationAndSending()));
        }
        public Common.Gen.DiagnosticReportInfo beginCreateDiagnosticReportWithoutSending()
        {
            // Same as above, but the report is created without upload.
            return Mapper.Map<Application.Entities.DiagnosticReportInfo, Common.Gen.DiagnosticReportInfo>(
                this.Invoke(
                    () => this.GetProcessor<IAsyncDiagnosticReportCreator>().BeginReportCreationWithoutUpload()));
        }

        public Common.Gen.DiagnosticReportInfo getDiagnosticReportInfo(string id)
        {
            // The id must be a GUID string. A malformed or null id makes new Guid throw inside
            // Invoke, which logs the error and rethrows it as a Thrift exception.
            return Mapper.Map<Application.Entities.DiagnosticReportInfo, Common.Gen.DiagnosticReportInfo>(
                this.Invoke(
                    () => this.GetProcessor<IAsyncDiagnosticReportCreator>().GetDiagnosticReportInfo(new Guid(id))));
        }

        public string saveCurrentIssuesReportToFile()
        {
            return this.Invoke(
                () => this.GetProcessor<ISyncIssuesLogger>().SaveCurrentIssuesReportToFile());
        }

        public List<Common.Gen.SyncIssueInfo> getSyncIssueList()
        {
            // ToList runs inside Invoke, so the issue sequence is read completely while errors are
            // still logged and mapped. The list is converted afterwards.
            return Mapper.Map<List<Sync.Desktop.Core.Common.SyncIssues.SyncIssueInfo>, List<Common.Gen.SyncIssueInfo>>(
                this.Invoke(() => this.GetProcessor<ISyncIssuesTrackingService>().GetSyncIssues().ToList()));
        }

        public void reportSyncIssueWithoutAffectedItem(Common.Gen.SyncIssueTypes type)
        {
            // The generated enum is mapped to the core SyncIssueTypes before the call. This method
            // and the next differ only in reporting the issue versus reporting its fix.
            Invoke(() => this.GetProcessor<ISyncIssuesTrackingService>().ReportSyncIssue(Mapper.Map<Common.Gen.SyncIssueTypes, Sync.Desktop.Core.Common.SyncIssues.SyncIssueTypes>(type)));
        }

        public void reportSyncIssueWithoutAffectedItemFixed(Common.Gen.SyncIssueTypes type)
        {
            Invoke(() => this.GetProcessor<ISyncIssuesTrackingService>().ReportFixForIssueWithoutAffectedItem(Mapper.Map<Common.Gen.SyncIssueTypes, Sync.Desktop.Core.Common.SyncIssues.SyncIssueTypes>(type)));
        }

        public void setMaxSafeItemsCount(int value)
        {
            // The value is passed on as given, with no range check here.
            Invoke(() => this.GetProcessor<IItemsSyncIssuesReporter>().SetMaxSafeItemsCount(value));
        }

        public string getApplicationVersion()
        {
            // The method group is passed straight to Invoke, so the version lookup gets the same
            // logging and exception mapping as the other calls.
            return Invoke<string>(VersionHelper.GetProductVersion);
        }

        public void setUpdateServiceUrlAndReportInfo(string updateServiceUrl)
        {
            Invoke(() => this.GetProcessor<IClientUpdateInfoReporter>().SetUpdateServiceUrlAndReportInfo(updateServiceUrl));
        }


        public string getDiagnosicServiceBaseUrl()
        {
            // The configuration, its Service section and the URI are used without null checks. If
            // any of them is null, the resulting exception is logged and rethrown by Invoke.
            return Invoke(() => GetProcessor<IConfigurationManager>().CurrentConfiguration.Service.DiagnosticServiceUri.ToString());
        }
        #endregion

        public void setSpeedLimits(Common.Gen.SpeedLimits speedLimits)
        {
            Invoke(
                () =>
                {
                    GetProcessor<IConfigurationManager>().SetSpeedLimits(
                        Mapper.Map<Common.Gen.SpeedLimits, Sync.Common.Entities.SpeedLimits>(speedLimits)
                    );
                });
        }

        public Common.Gen.SpeedLimits getSpeedLimits()
        {
            // The limits are read from the current client configuration and mapped back to the
            // generated type after Invoke returns.
            return Mapper.Map<Sync.Common.Entities.SpeedLimits, Common.Gen.SpeedLimits>(
                Invoke(() => GetProcessor<IConfigurationManager>().CurrentConfiguration.Client.SpeedLimits)
            );
        }

        public Common.Gen.AccessToken getCurrentAccessToken()
        {
            return Invoke(() =>
                {
                    var configuration = GetProcessor<IConfigurationManager>().CurrentConfiguration;
                    // A missing configuration or user yields null credentials instead of an
                    // exception.
                    var creds = configuration != null && configuration.User != null ? configuration.User.Credentials : null;
                    // Only token credentials carry an access token. Any other credentials, or
                    // none, return null.
                    if (creds is TokenCredentials)
                    {
                        return Mapper.Map<Sync.Common.Entities.AccessToken, Common.Gen.AccessToken>((creds as TokenCredentials).Token);
                    }
                    else
                    {
                        return null;
                    }
                });
        }

        public Common.Gen.WeblinkPolicyRule getReadWeblinkPolicy()
        {
            // Reads the client policy, takes a copy of its weblink rule set and returns the rule
            // for read level, mapped after Invoke returns.
            return Mapper.Map<Sync.Common.Entities.Policies.Rules.WeblinkPolicyRule, Common.Gen.WeblinkPolicyRule>(Invoke(() => GetProcessor<IPolicyManager>().GetPolicy(PolicyType.ClientPolicy).GetWeblinkRuleSetCopy().GetWeblinkPolicyRule(WeblinkLevel.Read)));
        }

        public void enableDesktopPlugin(Common.Gen.DesktopPluginType desktopPluginType)
        {
            Invoke(() =>
            {
                // Enable and disable differ only in which manager method is called.
                GetProcessor<IDesktopPluginManager>().EnableDesktopPlugin(Mapper.Map<Common.Gen.DesktopPluginType, Application.DesktopPluginType>(desktopPluginType));
            });
        }

        public void disableDesktopPlugin(Common.Gen.DesktopPluginType desktopPluginType)
        {
            Invoke(() =>
            {
                GetProcessor<IDesktopPluginManager>().DisableDesktopPlugin(Mapper.Map<Common.Gen.DesktopPluginType, Application.DesktopPluginType>(desktopPluginType));
            });
        }

        public DesktopPluginStatus getDesktopPluginStatus(Common.Gen.DesktopPluginType desktopPluginType)
        {
            return Invoke(() =>
            {
                var desktopPluginManager = GetProcessor<IDesktopPluginManager>();
                var status = new DesktopPluginStatus();
                // The enabled and installed states are queried separately, each with its own
                // mapping of the plugin type, so the two flags come from two independent reads.
                status.Enabled = desktopPluginManager.GetDesktopPluginEnableStatus(Mapper.Map<Common.Gen.DesktopPluginType, Application.DesktopPluginType>(desktopPluginType));
                status.Installed = desktopPluginManager.GetDesktopPluginInstalledStatus(Mapper.Map<Common.Gen.DesktopPluginType, Application.DesktopPluginType>(desktopPluginType));
                return status;
            });
        }

        #region Private

        /// <summary>
        /// Prefers the removal-capable unlinker, which is also an IUnlinker. It falls back to the
        /// plain IUnlinker when that lookup throws InvalidOperationException, as the processor
        /// provider base does for a type with neither an instance nor a factory.
        /// </summary>
        private IUnlinker GetUnlinker()
        {
            try
            {
                return this.GetProcessor<IUnlinkerWithLocalDataRemoval>();
            }
            catch (InvalidOperationException)
            {
                return this.GetProcessor<IUnlinker>();
            }
        }
        #endregion
    }
}
