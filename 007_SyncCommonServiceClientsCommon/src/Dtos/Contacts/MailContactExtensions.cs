/*
 * Converts mail contacts in both directions through the shared contact helpers. ToDto reuses the
 * generic field copy, and ToEntity fills a MailContact builder from the DTO's common fields.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;

namespace Sync.Common.ServiceClients.Common.Dtos.Contacts
{
    public static class MailContactExtensions
    {
        public static MailContactDto ToDto(this MailContact mailContact)
        {
            Guard.NotNull(mailContact, "mailContact");

            return mailContact.ToDto<MailContactDto>();
        }

        public static MailContact ToEntity(this MailContactDto mailContactDto)
        {
            Guard.NotNull(mailContactDto, "mailContactDto");

            return MailContact.GetBuilder()
                .FromContactDto(mailContactDto)
                .Build();
        }
    }
}
