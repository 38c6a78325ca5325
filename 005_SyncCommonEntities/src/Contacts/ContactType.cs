/*
 * Stored as a byte; Employee and External are aliases sharing the values of RegularUser and
 * ExternalUser.
 */
namespace Sync.Common.Entities.Contacts
{
  public enum ContactType : byte
  {
    RegularUser = 0x00,
    AnonymousUser = 0x01,
    ExternalUser = 0x02,
    ExternalShare = 0x03,
    AdminUser = 0x04,
    Group = 0x05,
    GroupMember = 0x06,
    MailContact = 0x07,
    System = 0x08,
    Team = 0x09,
    AnnouncedToExistingOrganization = 0x0A,
    Employee = RegularUser,
    External = ExternalUser
  }
}
