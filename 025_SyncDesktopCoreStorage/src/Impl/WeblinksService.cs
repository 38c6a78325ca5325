using System;
using System.Collections.Generic;

using Sync.Common.Contracts;
using Sync.Common.Entities.ExplicitPermissions;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.Policies.Rules;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Policies;

namespace Sync.Desktop.Core.Storage.Impl
{
    /// <summary>
    /// Provides functionality for weblinks creation on a specific <see cref="ServerPath"/> object.
    /// </summary>
    public class WeblinksService : IWeblinksService
    {
        private readonly IExplicitPermissionsManager explicitPermissionsManager;
        private readonly IPolicyManager policyManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="WeblinksService"/> class.
        /// </summary>
        /// <param name="explicitPermissionsManager">The explicit permissions manager.</param>
        /// <param name="policyManager">The policy manager.</param>
        public WeblinksService(IExplicitPermissionsManager explicitPermissionsManager, IPolicyManager policyManager)
        {
            Guard.NotNull(explicitPermissionsManager, "explicitPermissionsManager");
            Guard.NotNull(policyManager, "policyManager");
            //
            this.explicitPermissionsManager = explicitPermissionsManager;
            this.policyManager = policyManager;
        }

        /// <summary>
        /// Creates the weblink with the maximum expiration date allowed by the policy.
        /// </summary>
        /// <param name="serverPath">The server path for which the explicit permission should be applied.</param>
        /// <param name="level">The weblink level.</param>
        /// <param name="password">The optional password.</param>
        /// <returns>
        /// The <see cref="ExplicitPermissionInfo"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">serverPath</exception>
        public ExplicitPermissionInfo CreateWeblinkWithMaxExpirationDate(ServerPath serverPath, WeblinkLevel level, string password)
        {
            Guard.NotNull(serverPath, "serverPath");
            //
            return CreateWeblink(serverPath, level, password, true);
        }

        /// <summary>
        /// Sets the weblink password.
        /// </summary>
        /// <param name="weblinkId">The weblink id.</param>
        /// <param name="serverPath">The server path.</param>
        /// <param name="password">The password.</param>
        /// <returns>
        /// The <see cref="ExplicitPermissionInfo"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// </exception>
        public ExplicitPermissionInfo SetWeblinkPassword(string weblinkId, ServerPath serverPath, string password)
        {
            Guard.NotNullOrEmpty(weblinkId, "weblinkId");
            Guard.NotNull(serverPath, "serverPath");
            //
            return explicitPermissionsManager.UpdateExplicitPermissionPassword(weblinkId, serverPath, password);
        }

        /// <summary>
        /// Creates the weblink without expiration date, subject to the policy.
        /// </summary>
        /// <param name="serverPath">The server path for which the explicit permission should be applied.</param>
        /// <param name="level">The weblink level.</param>
        /// <param name="password">The optional password.</param>
        /// <returns>
        /// The <see cref="ExplicitPermissionInfo" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">serverPath</exception>
        public ExplicitPermissionInfo CreateWeblinkWithoutExpirationDate(ServerPath serverPath, WeblinkLevel level, string password)
        {
            Guard.NotNull(serverPath, "serverPath");
            //
            return CreateWeblink(serverPath, level, password, false);
        }

        /// <summary>
        /// Gets the existing weblinks.
        /// </summary>
        /// <param name="serverPath">The server path.</param>
        /// <param name="level">The level.</param>
        /// <returns>
        /// The <see cref="List{ExplicitPermissionInfo}" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">serverPath</exception>
        public List<ExplicitPermissionInfo> GetExistingWeblinks(ServerPath serverPath, WeblinkLevel level)
        {
            Guard.NotNull(serverPath, "serverPath");
            //
            return explicitPermissionsManager.GetExplicitPermissions(serverPath, ExplicitPermissionType.Weblink, GetExplicitPermissionLevel(level));
        }

        private static ExplicitPermissionLevel GetExplicitPermissionLevel(WeblinkLevel level)
        {
            switch (level)
            {
                case WeblinkLevel.DownloadView:
                    return ExplicitPermissionLevel.Download;
                //
                case WeblinkLevel.View:
                    return ExplicitPermissionLevel.View;
                //
                case WeblinkLevel.UploadView:
                    return ExplicitPermissionLevel.Upload;
                //
                case WeblinkLevel.UploadDownloadView:
                    return ExplicitPermissionLevel.UploadDownload;
                //
                default:
                    {
                        throw new ArgumentException(string.Format("{0} ExplicitPermissionLevel is not valid for weblinks", level));
                    }
            }
        }

        private static DateTime? GetMaxExpirationPeriodViaPolicy(WeblinkPolicyRule policyRule)
        {
            if (policyRule.MaxExpirationPeriod != 0)
            {
                return DateTime.UtcNow.Date + TimeSpan.FromDays(policyRule.MaxExpirationPeriod) + new TimeSpan(23, 59, 59);
            }
            return null;
        }

        private ExplicitPermissionInfo CreateWeblink(ServerPath serverPath, WeblinkLevel level, string password, bool setMaxExpirationDate)
        {
            WeblinkPolicyRule weblinkPolicyRule = policyManager.GetPolicy(PolicyType.Weblinks).GetWeblinkRuleSetCopy().GetWeblinkPolicyRule(level);
            DateTime? expirationDate = setMaxExpirationDate ? GetMaxExpirationPeriodViaPolicy(weblinkPolicyRule) : null;
            //
            EnsureWeblinkIsValidForPolicy(serverPath, weblinkPolicyRule, level, password, expirationDate);
            //
            return explicitPermissionsManager.CreateExplicitPermission(serverPath, ExplicitPermissionType.Weblink, GetExplicitPermissionLevel(level), password, expirationDate);
        }

        private void EnsureWeblinkIsValidForPolicy(ServerPath serverPath, WeblinkPolicyRule policy, WeblinkLevel level, string password, DateTime? expirationDate)
        {
            if (serverPath.IsAttachmentsFolder)
            {
                return;
            }
            if (policy.PasswordRequired && string.IsNullOrEmpty(password))
            {
                throw new InvalidOperationException(string.Format("Password is required for {0} level weblinks", level));
            }
            //
            if (policy.MaxExpirationPeriod != 0 && (!expirationDate.HasValue || expirationDate.Value > GetMaxExpirationPeriodViaPolicy(policy)))
            {
                throw new InvalidOperationException(string.Format("Weblink should expire in {0} days", policy.MaxExpirationPeriod));
            }
        }
    }
}
