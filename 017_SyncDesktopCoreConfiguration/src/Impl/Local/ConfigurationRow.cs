/*
 * Plain data holder for one stored row of the Configuration table: client settings, speed limits,
 * user identity, token fields and two string columns. Every member is a public get/set property
 * with no logic or checks.
 */
using System;

namespace Sync.Desktop.Core.Configuration.Impl.Local
{
    /// <summary>
    /// One row of the Configuration table, as stored.
    /// </summary>
    public class ConfigurationRow
    {
        public bool IsFirstRun { get; set; }
        public string SyncFolder { get; set; }
        public string DestSyncFolder { get; set; }
        public int RemapState { get; set; }
        public Guid ClientId { get; set; }
        public bool AreNotificationsEnabled { get; set; }
        public bool AreProductTipsEnabled { get; set; }
        public int UploadSpeedLimit { get; set; }
        public int DownloadSpeedLimit { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// These two are nullable, unlike the other numeric fields, so a row can carry no token
        /// timing.
        /// </summary>
        public long? TokenObtainedAt { get; set; }
        public int? TokenExpiresIn { get; set; }
        public string ServiceConfiguration { get; set; }
        public string UnifiedLoginExternalUrls { get; set; }
    }
}
