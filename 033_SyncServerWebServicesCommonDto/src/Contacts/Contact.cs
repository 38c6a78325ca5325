/*
 * Enumerations for contacts: the kind of account or entry a contact stands for, and the fields a
 * contact list can be sorted by.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Sync.Server.WebServices.Common.Dto.Users;

namespace Sync.Server.WebServices.Common.Dto.Contacts
{
    public enum ContactTypeDto
    {
        [EnumMember(Value = "regular_user")]
        RegularUser = 0,

        [EnumMember(Value = "anonymous_user")]
        AnonymousUser,

        [EnumMember(Value = "external_share")]
        ExternalShare,

        [EnumMember(Value = "external_user")]
        ExternalUser,

        [EnumMember(Value = "admin_user")]
        AdminUser,

        [EnumMember(Value = "group")]
        Group,

        [EnumMember(Value = "group_member")]
        GroupMember,

        [EnumMember(Value = "mail_contact")]
        MailContact
    }
    
    /// <summary>
    /// Represents contact sort fields.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ContactSortByDto
    {
        [EnumMember(Value = "display_name")]
        DisplayName,

        [EnumMember(Value = "email")]
        Email,

        [EnumMember(Value = "department")]
        Department,

        [EnumMember(Value = "job_title")]
        JobTitle,

        [EnumMember(Value = "type")]
        Type
    }
}
