using Sync.Common.Contracts;
using Sync.Server.WebServices.Common.Dto.Contacts;
using MailContact = Sync.Common.Entities.Contacts.MailContact;

namespace Sync.Server.WebServices.Common.Dto.Converters
{
    /// <summary>
    /// This class provides extension functions to work with mail contact dtos and entities.
    /// </summary>
    public static class MailContactExtensions
    {
        /// <summary>
        /// This function transforms the mail contact entity to its dto representation.
        /// </summary>
        /// <param name="mailContact">The mail contact - must not be null.</param>
        /// <returns>The dto representation.</returns>
        public static MailContactDto ToDto( this MailContact mailContact )
        {
            Guard.NotNull( mailContact, "mailContact" );

            return ContactExtensions.ToDto<MailContactDto>( mailContact );
        }

        /// <summary>
        /// This function transforms the mail contact dto to its entity representation.
        /// </summary>
        /// <param name="mailContactDto">The mail contact dto - must not be null.</param>
        /// <returns>The entity representation.</returns>
        public static MailContact ToEntity( this MailContactDto mailContactDto )
        {
            Guard.NotNull( mailContactDto, "mailContactDto" );

            return MailContact
                .GetBuilder()
                .FromContactDto( mailContactDto )
                .Build();
        }
    }
}
