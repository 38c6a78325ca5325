/*
 * Adds no members to ContactDto; only the type tells it apart.
 */
namespace Sync.Server.WebServices.Common.Dto.Contacts
{
    public class MailContactDto : ContactDto
    {
    }
}
