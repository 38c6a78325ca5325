/*
 * Reads the unified-login client id, login page and redirect URI once from application settings
 * and rejects missing values. It then builds login page URIs whose query describes this client.
 */
using System.Collections.Specialized;
using Sync.Common.Utils.Extensions;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class UnifiedLoginSettingsProvider : IUnifiedLoginSettingsProvider
    {
        private readonly IClientInfoProvider clientInfoProvider;

        private readonly string unifiedLoginClientId;
        private readonly System.Uri unifiedLoginPageUri;
        private readonly System.Uri unifiedLoginRedirectUri;

        /// <summary>
        /// Settings are read once here and validated straight away, so construction throws
        /// InvalidOperationException when a required value is missing.
        /// </summary>
        public UnifiedLoginSettingsProvider(IApplicationSettingsManager applicationSettingsProvider, IClientInfoProvider clientInfoProvider)
        {
            this.clientInfoProvider = clientInfoProvider;
            var settings = applicationSettingsProvider.GetSettings();
            unifiedLoginClientId = settings.UnifiedLoginClientId;
            unifiedLoginPageUri = settings.UnifiedLoginPageUri;
            unifiedLoginRedirectUri = settings.UnifiedLoginRedirectUri;

            ValidateUnifiedLoginSettings();
        }

        /// <summary>
        /// Client info is fetched on every call. The query always carries client_id, client_type,
        /// client_version, application_client_id, redirect_uri and hide_login_options=true. The
        /// query is appended to the configured login page URI.
        /// </summary>
        public System.Uri GetLoginPageUri(string loginHint = null)
        {
            var clientInfo = clientInfoProvider.GetClientInfo();
            var parameters = new NameValueCollection
            {
                { "client_id", unifiedLoginClientId },
                { "client_type", clientInfo.Type },
                { "client_version", clientInfo.Version },
                { "application_client_id", clientInfo.ID.ToString("D") },
                { "redirect_uri", unifiedLoginRedirectUri.ToString() },
                { "hide_login_options", "true" }
            };

            // A null or empty hint adds no login_hint parameter.
            if (!string.IsNullOrEmpty(loginHint))
            {
                parameters.Add("login_hint", loginHint);
            }

            return unifiedLoginPageUri.CombineWithQuery(parameters);
        }

        public System.Uri GetExpectedRedirectUri()
        {
            return unifiedLoginRedirectUri;
        }

        /// <summary>
        /// Checks run in this order: page URI, then client id, then redirect URI, so only the first
        /// missing value is reported. The client id is rejected when empty as well as when null;
        /// the URIs are rejected only when null.
        /// </summary>
        private void ValidateUnifiedLoginSettings()
        {
            if (unifiedLoginPageUri == null)
            {
                throw new System.InvalidOperationException("Unified login page should be set via application settings");
            }
            if (string.IsNullOrEmpty(unifiedLoginClientId))
            {
                throw new System.InvalidOperationException("Unified login client id cannot be empty");
            }
            if (unifiedLoginRedirectUri == null)
            {
                throw new System.InvalidOperationException("Unified login redirect uri should be set via application settings");
            }
        }
    }
}
