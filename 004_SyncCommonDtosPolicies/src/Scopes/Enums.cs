using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sync.Common.Dtos.Policies.Scopes {
    /// <summary>
    /// Identifies the set of users/clients that a policy applies to.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PolicyScopeTypeDto {
        /// <summary>
        /// Policy applies to a single user, given in the "target" field.
        /// </summary>
        [EnumMember(Value = "user")]
        User,

        /// <summary>
        /// Policy applies to all users that are NOT systems.
        /// </summary>
        [EnumMember(Value = "user_type")]
        UserType,

        /// <summary>
        /// Policy applies to all members (direct and indirect) of the group,
        /// given in the "target" field.
        /// </summary>
        [EnumMember(Value = "group")]
        Group,

        /// <summary>
        /// Policy applies to a single client, given in the "target" field.
        /// </summary>
        [EnumMember(Value = "client")]
        Client,

        /// <summary>
        /// Policy applies to all clients corresponding to the type/bucket,
        /// given in the "target" field.
        /// </summary>
        [EnumMember(Value = "client_type")]
        ClientType,

        /// <summary>
        /// Policy applies to all clients corresponding to the category,
        /// given in the "target" field.
        /// </summary>
        [EnumMember(Value = "client_category")]
        ClientCategory,
    }
}

namespace Sync.Common.Dtos {
    /// <summary>
    /// Category of a client.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ClientCategoryDto {
        /// <summary>
        /// Corporate client.
        /// </summary>
        [EnumMember(Value = "corporate")]
        Corporate,

        /// <summary>
        /// Personal client.
        /// </summary>
        [EnumMember(Value = "personal")]
        Personal,
    }
}
