using System;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Utils;
using Sync.Server.WebServices.Common.Dto.Contacts;
using Sync.Server.WebServices.Common.Dto.Groups;
using Sync.Server.WebServices.Common.Dto.Permissions;
using Sync.Server.WebServices.Common.Dto.Users;
using Contact = Sync.Common.Entities.Contacts.Contact;
using ContactQuery = Sync.Common.Entities.Contacts.ContactQuery;
using ContactSortBy = Sync.Common.Entities.Contacts.ContactSortBy;
using ContactType = Sync.Common.Entities.Contacts.ContactType;
using ContactWithPermissionLevel = Sync.Common.Entities.Contacts.ContactWithPermissionLevel;
using Group = Sync.Common.Entities.Groups.Group;
using MailContact = Sync.Common.Entities.Contacts.MailContact;
using PermissionLevel = Sync.Common.Entities.Permissions.PermissionLevel;

namespace Sync.Server.WebServices.Common.Dto.Converters
{
    /// <summary>
    /// This class provides extension functions to work with contact dtos and entities.
    /// </summary>
    public static class ContactExtensions
    {
        /// <summary>
        /// This function transforms the contact entity to its dto representation.
        /// </summary>
        /// <param name="contact">The contact - must not be null.</param>
        /// <typeparam name="TDto">The concrete type of the dto - must not be null.</typeparam>
        /// <returns>The dto representation.</returns>
        public static TDto ToDto<TDto>(this Contact contact) where TDto : ContactDto, new()
        {
            Guard.NotNull( contact, "contact" );

            return new TDto
            {
                Identity = contact.Identity,
                Email = contact.Email,
                DisplayName = contact.DisplayName,
                OrganizationID = contact.OrganizationID,
                Department = contact.Department,
                JobTitle = contact.JobTitle
            };
        }

        /// <summary>
        /// This function transforms the contact dto to its entity representation.
        /// </summary>
        /// <param name="contactDto">The contact dto - must not be null.</param>
        /// <returns>The entity representation.</returns>
        public static Contact ToEntity( this ContactDto contactDto )
        {
            Guard.NotNull( contactDto, "contactDto" );

            return Switch<Contact>
                .OnType( contactDto )
                .Case<UserDto>( userDto => userDto.ToEntity() )
                .Case<GroupDto>( groupDto => groupDto.ToEntity() )
                .Case<MailContactDto>( mailContactDto => mailContactDto.ToEntity() )
                .OtherwiseThrow( "Invalid type." )
                .Result;
        }

        /// <summary>
        /// This function transforms the contact dto to its entity representation.
        /// </summary>
        /// <param name="contactDto">The contact dto - must not be null.</param>
        /// <returns>The entity representation.</returns>
        public static ContactWithPermissionLevel ToEntityWithPermissionLevel( this ContactDto contactDto )
        {
            Guard.NotNull( contactDto, "contactDto" );

            Contact contact = Switch<Contact>
                .OnType( contactDto )
                .Case<UserDto>( userDto => userDto.ToEntity() )
                .Case<GroupDto>( groupDto => groupDto.ToEntity() )
                .Case<MailContactDto>( mailContactDto => mailContactDto.ToEntity() )
                .OtherwiseThrow( "Invalid type." )
                .Result;

            return new ContactWithPermissionLevel.Builder()
                .WithContact( contact )
                .WithPermissionLevel( contactDto.PermissionLevel.HasValue ? contactDto.PermissionLevel.Value.ToEntity() : (PermissionLevel?)null )
                .Build();
        }

        /// <summary>
        /// This function assigns the dto's properties to the builder's properties. Note that this does not build the builder.
        /// </summary>
        /// <param name="builder">The builder - must not be null.</param>
        /// <param name="contactDto">The contact dto - must not be null.</param>
        /// <typeparam name="TBuilder">The concrete type of the builder - must not be null.</typeparam>
        /// <returns>The builder argument.</returns>
        public static TBuilder FromContactDto<TBuilder>( this TBuilder builder, ContactDto contactDto ) where TBuilder : Contact.BuilderBase<TBuilder>
        {
            Guard.NotNull( builder, "builder" );
            Guard.NotNull( contactDto, "contactDto" );

            return builder
                .WithIdentity( contactDto.Identity )
                .WithEmail( contactDto.Email )
                .WithDisplayName( contactDto.DisplayName )
                .WithOrganizationID( contactDto.OrganizationID.GetValueOrDefault() )
                .WithDepartment( contactDto.Department )
                .WithJobTitle( contactDto.JobTitle );
        }

        /// <summary>
        /// This function transforms the contact type entity to its dto representation.
        /// </summary>
        /// <param name="contactType">The contact type.</param>
        /// <returns>The dto representation.</returns>
        public static ContactTypeDto ToDto( this ContactType contactType )
        {
            switch ( contactType )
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
                case ContactType.GroupMember:
                    return ContactTypeDto.GroupMember;
                default:
                    throw new ArgumentOutOfRangeException( "contactType" );
            }
        }

        /// <summary>
        /// This function transforms the nullable contact type entity to its dto representation.
        /// </summary>
        /// <param name="contactType">The contact type.</param>
        /// <returns>The dto representation.</returns>
        public static ContactTypeDto? ToDto( this ContactType? contactType )
        {
            if ( !contactType.HasValue )
            {
                return null;
            }

            return contactType.Value.ToDto();
        }

        /// <summary>
        /// This function transforms the contact type dto to its entity representation.
        /// </summary>
        /// <param name="contactTypeDto">The contact type dto.</param>
        /// <returns>The entity representation.</returns>
        public static ContactType ToEntity( this ContactTypeDto contactTypeDto )
        {
            switch ( contactTypeDto )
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
                case ContactTypeDto.GroupMember:
                    return ContactType.GroupMember;
                default:
                    throw new ArgumentOutOfRangeException( "contactTypeDto" );
            }
        }

        /// <summary>
        /// This function transforms the contact sort by entity to its dto representation.
        /// </summary>
        /// <param name="contactSortBy">The contact sort by.</param>
        /// <returns>The dto representation.</returns>
        public static ContactSortByDto ToDto( this ContactSortBy contactSortBy )
        {
            switch ( contactSortBy )
            {
                case ContactSortBy.DisplayName:
                    return ContactSortByDto.DisplayName;
                case ContactSortBy.Email:
                    return ContactSortByDto.Email;
                case ContactSortBy.Department:
                    return ContactSortByDto.Department;
                case ContactSortBy.JobTitle:
                    return ContactSortByDto.JobTitle;
                case ContactSortBy.Type:
                    return ContactSortByDto.Type;
                default:
                    throw new ArgumentOutOfRangeException( "contactSortBy" );
            }
        }

        /// <summary>
        /// This function transforms the contact query entity to its dto representation.
        /// </summary>
        /// <param name="contactQuery">The contact query - must not be null.</param>
        /// <returns>The dto representation.</returns>
        public static ContactQueryDto ToDto( this ContactQuery contactQuery )
        {
            return new ContactQueryDto
            {
                PageNumber = contactQuery.PageNumber,
                PageSize = contactQuery.PageSize,
                SearchString = contactQuery.SearchString,
                SortBy = contactQuery.SortBy.ToDto(),
                SortDirection = contactQuery.SortDirection.ToDto(),
                Types = ( from x in contactQuery.Types select x.ToDto() ).ToArray(),
                StartWith = contactQuery.StartWith,
                IncludeEffectivePermissionsFor = contactQuery.IncludeEffectivePermissionsFor,
                IncludeExplicitPermissionsFor = contactQuery.IncludeExplicitPermissionsFor,
                MemberOfGroup = contactQuery.MemberOfGroup
            };
        }

        /// <summary>
        /// This function transforms the nullable contact type dto to its entity representation.
        /// </summary>
        /// <param name="contactTypeDto">The contact type dto.</param>
        /// <returns>The entity representation.</returns>
        public static ContactType ToEntity( this ContactTypeDto? contactTypeDto )
        {
            return contactTypeDto.HasValue ? contactTypeDto.Value.ToEntity() : ContactType.RegularUser;
        }
    }
}
