/*
 * Builds the concrete contact DTO that a shared type-discriminated JSON converter then fills in,
 * choosing the class by the contact type read from the payload.
 */
using Sync.Common.ServiceClients.Common.Dtos.Contacts;
using Sync.Common.Dtos;
using Sync.Common.ServiceClients.Common.Dtos.Users;
using System;
using Sync.Common.ServiceClients.Common.Dtos.Groups;
namespace Sync.Common.ServiceClients.Common.Converters
{
    public class ContactJsonConverter : TypeJsonConverter<ContactDto, ContactTypeDto>
    {
        /// <summary>
        /// RegularUser, ExternalUser and AdminUser all get a plain UserDto. AnonymousUser,
        /// ExternalShare and any undeclared value reach the default branch and throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected override ContactDto CreateDto(ContactTypeDto type)
        {
            switch (type)
            {
                case ContactTypeDto.RegularUser:
                case ContactTypeDto.ExternalUser:
                case ContactTypeDto.AdminUser:
                {
                    return new UserDto();
                }
                case ContactTypeDto.Group:
                {
                    return new GroupDto();
                }
                case ContactTypeDto.MailContact:
                {
                    return new MailContactDto();
                }
                default:
                {
                    throw new ArgumentOutOfRangeException("type");
                }
            }
        }
    }
}
