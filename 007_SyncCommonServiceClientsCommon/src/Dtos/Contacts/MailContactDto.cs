/*
 * Marks a contact as a mail contact; it adds no fields beyond ContactDto.
 */
namespace Sync.Common.ServiceClients.Common.Dtos.Contacts
{
    public class MailContactDto : ContactDto
    {
    }
}
