using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sync.Common.Dtos.Policies.Rules {
    /// <summary>
    /// Type of policy rule.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PolicyRuleTypeDto {
        /// <summary>
        /// A folder policy rule.
        /// If a location is given, the rule applies only to that location (including subdirectories).
        /// The filemask applies only to files within the given location.
        /// </summary>
        [EnumMember(Value = "folder")]
        Folder,

        /// <summary>
        /// A schedule policy rule.
        /// Applies only to newly synced files.
        /// Using the clause "extension" is valid.
        /// </summary>
        [EnumMember(Value = "schedule")]
        Schedule,

        /// <summary>
        /// An enforce policy rule.
        /// A location defines where files must be backed up.
        /// The clause "filemask" defines the source of the backup.
        /// </summary>
        [EnumMember(Value = "enforce")]
        Enforce,

        /// <summary>
        /// A weblink policy rule.
        /// A location defines which files are valid to share.
        /// The filemask defines which files are valid to share.
        /// The "backprorate" clause defines the amount of time in days until links should expire.
        /// </summary>
        [EnumMember(Value = "weblink")]
        Weblink,

        /// <summary>
        /// A restore_by_date policy rule.
        /// The clause "before" indicates the oldest point in time a client can browse when restoring.
        /// </summary>
        [EnumMember(Value = "restore_by_date")]
        RestoreByDate,
    }

    /// <summary>
    /// Access privilege for a weblink policy rule.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WeblinkLevelDto {
        /// <summary>
        /// Read Privielege.
        /// </summary>
        [EnumMember(Value = "read")]
        Read,

        /// <summary>
        /// Write Privilege.
        /// </summary>
        [EnumMember(Value = "write")]
        Write,

        /// <summary>
        /// No privileges. Can only preview.
        /// </summary>
        [EnumMember(Value = "preview")]
        Preview,

        /// <summary>
        /// Write Only privileges.
        /// </summary>
        [EnumMember(Value = "write_only")]
        WriteOnly,
    }

    /// <summary>
    /// Access restriction for a weblink policy rule.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WeblinkUserRestrictionDto {
        /// <summary>
        /// No Restriction.
        /// </summary>
        [EnumMember(Value = "none")]
        None,

        /// <summary>
        /// Public.
        /// </summary>
        [EnumMember(Value = "registered")]
        Registered,

        /// <summary>
        /// Public within Corporate.
        /// </summary>
        [EnumMember(Value = "same_organization")]
        SameOrganization,
    }
}
