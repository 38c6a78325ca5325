/*
 * Lock details read from JSON: who holds the lock, by identity and by display name, and when it
 * was taken.
 */
using System;
using Newtonsoft.Json;
using Sync.Common.Entities.Identities;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class LockDto
    {
        [JsonProperty(PropertyName = "locker_identity")]
        public GuidIdentity LockerIdentity { get; set; }

        [JsonProperty(PropertyName = "locker_display_name")]
        public string LockerDisplayName { get; set; }

        /// <summary>
        /// Non-nullable, so a missing lock_date reads as DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "lock_date")]
        public DateTime LockDate { get; set; }
    }
}
