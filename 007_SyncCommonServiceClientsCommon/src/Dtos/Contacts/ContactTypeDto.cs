/*
 * Kinds of contact, each named as in JSON payloads. ContactJsonConverter builds DTOs for five of
 * them and throws for AnonymousUser and ExternalShare.
 */
using System.Runtime.Serialization;

namespace Sync.Common.ServiceClients.Common.Dtos.Contacts
{
    public enum ContactTypeDto
    {
        [EnumMember(Value = "regular_user")]
        RegularUser,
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
        [EnumMember(Value = "mail_contact")]
        MailContact
    }
}
