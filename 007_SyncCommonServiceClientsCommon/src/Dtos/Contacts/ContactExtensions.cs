/*
 * Converts contacts between entity and DTO form in both directions. ToDto<TDto> copies the six
 * common fields into a ContactDto subtype. ToEntity picks the user, group or mail-contact
 * converter by the DTO's runtime type, and MailContactExtensions builds its entity through
 * FromContactDto, which fills the same six fields back into a builder. The ContactType enum is
 * mapped member by member in both directions.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Utils;

namespace Sync.Common.ServiceClients.Common.Dtos.Contacts
{
    using Sync.Common.ServiceClients.Common.Dtos.Groups;
    using Sync.Common.ServiceClients.Common.Dtos.Users;

    public static class ContactExtensions
    {
        /// <summary>
        /// The new() constraint lets subtype converters such as MailContactExtensions reuse this
        /// copy. Any field a subtype adds stays at its default and has to be set by the caller.
        /// </summary>
        public static TDto ToDto<TDto>(this Contact contact) where TDto : ContactDto, new()
        {
            Guard.NotNull(contact, "contact");

            return new TDto
            {
                Identity = contact.Identity,
                Email = contact.Email,
                DisplayName = contact.DisplayName,
                OrganizationID = contact.OrganizationID,
                Department = contact.Department,
                JobTitle = contact.JobTitle,
            };
        }

        public static Contact ToEntity(this ContactDto contactDto)
        {
            Guard.NotNull(contactDto, "contactDto");

            // The converter is chosen by the DTO's runtime type. A DTO that matches none of the
            // three cases falls through to OtherwiseThrow with the message "Invalid type.".
            return Switch<Contact>
                .OnType(contactDto)
                .Case<UserDto>(UserExtensions.ToEntity)
                .Case<GroupDto>(GroupExtensions.ToEntity)
                .Case<MailContactDto>(mailContactDto => mailContactDto.ToEntity())
                .OtherwiseThrow("Invalid type.")
                .Result;
        }

        /// <summary>
        /// The self-referencing generic keeps the concrete builder type through the chain, so a
        /// caller can go on with subtype setters and then call Build.
        /// </summary>
        public static TBuilder FromContactDto<TBuilder>(this TBuilder builder, ContactDto contactDto)
            where TBuilder : Contact.BuilderBase<TBuilder>
        {
            Guard.NotNull(builder, "builder");
            Guard.NotNull(contactDto, "contactDto");

            // A missing organization ID becomes 0 here. For example, a DTO with OrganizationID
            // null builds a contact whose organization is 0.
            return builder.WithIdentity(contactDto.Identity)
                .WithEmail(contactDto.Email)
                .WithDisplayName(contactDto.DisplayName)
                .WithOrganizationID(contactDto.OrganizationID.GetValueOrDefault())
                .WithDepartment(contactDto.Department)
                .WithJobTitle(contactDto.JobTitle);
        }

        /// <summary>
        /// This is an explicit switch rather than a cast, so the mapping holds even if the two
        /// enums number their members differently.
        /// </summary>
        public static ContactTypeDto ToDto(this ContactType contactType)
        {
            switch (contactType)
            {
                case ContactType.RegularUser:
                    return ContactTypeDto.RegularUser;

                case ContactType.AnonymousUser:
                    return ContactTypeDto.AnonymousUser;

                case ContactType.ExternalUser:
                    return ContactTypeDto.ExternalUser;

                case ContactType.ExternalShare:
                    return ContactTypeDto.ExternalShare;

                case ContactType.AdminUser:
                    return ContactTypeDto.AdminUser;

                case ContactType.Group:
                    return ContactTypeDto.Group;

                case ContactType.MailContact:
                    return ContactTypeDto.MailContact;

                default:
                    throw new ArgumentOutOfRangeException("contactType");
            }
        }

        /// <summary>
        /// Null stays null. Any other value goes through the non-nullable overload and throws the
        /// same way for an unmapped member.
        /// </summary>
        public static ContactTypeDto? ToDto(this ContactType? contactType)
        {
            return contactType == null ? new ContactTypeDto?() : contactType.Value.ToDto();
        }

        /// <summary>
        /// Inverse of ToDto(ContactType). An unmapped value throws ArgumentOutOfRangeException
        /// naming contactTypeDto.
        /// </summary>
        public static ContactType ToEntity(this ContactTypeDto contactTypeDto)
        {
            switch (contactTypeDto)
            {
                case ContactTypeDto.RegularUser:
                    return ContactType.RegularUser;

                case ContactTypeDto.AnonymousUser:
                    return ContactType.AnonymousUser;

                case ContactTypeDto.ExternalShare:
                    return ContactType.ExternalShare;

                case ContactTypeDto.ExternalUser:
                    return ContactType.ExternalUser;

                case ContactTypeDto.AdminUser:
                    return ContactType.AdminUser;

                case ContactTypeDto.Group:
                    return ContactType.Group;

                case ContactTypeDto.MailContact:
                    return ContactType.MailContact;

                default:
                    throw new ArgumentOutOfRangeException("contactTypeDto");
            }
        }
    }
}
