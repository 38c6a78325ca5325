/*
 * Builds web-app URLs that carry an access code, for item commands, the feedback form and other
 * web commands. Every URL starts from the configured web app URI and replaces its query with
 * escaped name=value pairs. Each URL requests an access code from the provider with a one-hour
 * lifetime and renewal allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Application.Impl
{
    /// <summary>
    /// Builds URLs for web commands.
    /// </summary>
    public sealed class WebCommandManager : IWebCommandManager
    {
        /// <summary>
        /// The lifetime and renewability requested for every access code embedded in a URL.
        /// </summary>
        private static readonly TimeSpan WebTokenExpiration = TimeSpan.FromHours(1);
        private const bool IsWebTokenRenewable = true;
        private readonly IAccessCodeProvider accessCodeProvider;
        private readonly IConfigurationManager configurationManager;

        /// <summary>
        /// Initializes instance.
        /// </summary>
        /// <param name="accessCodeProvider"/>
        /// <param name="configurationManager"/>
        public WebCommandManager(IAccessCodeProvider accessCodeProvider, IConfigurationManager configurationManager)
        {
            Guard.NotNull(accessCodeProvider, "accessCodeProvider");
            Guard.NotNull(configurationManager, "configurationManager");

            this.accessCodeProvider = accessCodeProvider;
            this.configurationManager = configurationManager;
        }

        /// <summary>
        /// Gets item command <see cref="Uri"/> for current context.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="path">Command target item path.</param>
        /// <param name="fileSpace">Command target item file space path, if different from current file space.</param>
        public Uri GetItemCommandUrl(ItemCommand command, ServerPath path, ServerPath fileSpace = null)
        {
            Guard.NotNull(path, "path");

            var parameters = new List<NameValue>();
            // View is the default, so no command parameter is sent for it, and a View URL carries
            // only accesscode, path and the optional filespace.
            if (command != ItemCommand.View)
                parameters.Add(new NameValue("command", command));

            // Parameters keep this order: command (if any), accesscode, path, then filespace.
            parameters.Add(new NameValue("accesscode", GetAccessCode()));
            parameters.Add(new NameValue("path", path));

            if (fileSpace != null)
                parameters.Add(new NameValue("filespace", fileSpace));

            return GetWebCommandUrl(parameters);
        }

        /// <summary>
        /// Produces a query of the form
        /// command=ShowFeedbackForm&amp;accesscode=…&amp;feedbacksource=…, with an empty source
        /// rejected by the guard.
        /// </summary>
        public Uri GetShowFeedbackFormCommandUrl(string feedbackSource)
        {
            Guard.NotNullOrEmpty(feedbackSource, "feedbackSource");

            return GetWebCommandUrl(new[]
            {
                new NameValue("command", "ShowFeedbackForm"),
                new NameValue("accesscode", GetAccessCode()),
                new NameValue("feedbacksource", feedbackSource)
            });
        }

        /// <summary>
        /// Gets the web command's URL for the specified web command.
        /// </summary>
        public Uri GetWebCommandUrl(WebCommand command)
        {
            // The command value is written through ToString, so an enum member is sent by its
            // name.
            return GetWebCommandUrl(new[]
            {
                new NameValue("command", command),
                new NameValue("accesscode", GetAccessCode())
            });
        }

        private static string GetUriQueryString(IEnumerable<NameValue> parameters)
        {
            // Both names and values are escaped with EscapeDataString. For example, a value whose
            // ToString is /Docs/a b becomes %2FDocs%2Fa%20b.
            return string.Join("&", parameters.Select(parameter =>
                string.Format("{0}={1}", Uri.EscapeDataString(parameter.Name), Uri.EscapeDataString(parameter.Value.ToString()))));
        }

        private string GetAccessCode()
        {
            // Called once per URL, so every URL built requests its own access code from the
            // provider.
            return accessCodeProvider.GetAccessCode(WebTokenExpiration, IsWebTokenRenewable).Code;
        }

        /// <summary>
        /// Gets the URL for the specified web command.
        /// </summary>
        private Uri GetWebCommandUrl(IEnumerable<NameValue> parameters)
        {
            // Setting Query on UriBuilder replaces any query already on WebAppUri, while scheme,
            // host and path are kept.
            return new UriBuilder(configurationManager.CurrentConfiguration.Service.WebAppUri)
            {
                Query = GetUriQueryString(parameters)
            }.Uri;
        }
    }
}
