/*
 * Pairs a contact with an optional permission level; properties have private setters, and
 * instances come from the protected constructor through the nested Builder or a subclass.
 * GetBuilder starts an empty builder, ToBuilder copies an existing instance's values, the With
 * methods set a value and return the same builder for chaining, and Build passes the collected
 * values to the constructor.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Permissions;

namespace Sync.Common.Entities.Contacts
{
  public class ContactWithPermissionLevel
  {
    protected ContactWithPermissionLevel(Contact contact, PermissionLevel? permissionLevel )
    {
      // Build always reaches this check, so a builder that never received WithContact passes it a
      // null contact.
      Guard.NotNull(contact, "contact");

      Contact = contact;
      PermissionLevel = permissionLevel;
    }

    public Contact Contact { get; private set; }
    public PermissionLevel? PermissionLevel { get; private set; }

    public static Builder GetBuilder()
    {
      return new Builder();
    }

    public Builder ToBuilder()
    {
      return new Builder(this);
    }

    public class Builder
    {
      public Builder()
      {}

      public Builder(ContactWithPermissionLevel contact)
      {
        Guard.NotNull(contact, "contact");

        Contact = contact.Contact;
        PermissionLevel = contact.PermissionLevel;
      }

      protected Contact Contact { get; private set; }
      protected PermissionLevel? PermissionLevel { get; private set; }

      public Builder WithContact(Contact contact)
      {
        Contact = contact;
        return this;
      }

      public Builder WithPermissionLevel(PermissionLevel? permissionLevel)
      {
        PermissionLevel = permissionLevel;
        return this;
      }

      public ContactWithPermissionLevel Build()
      {
        return new ContactWithPermissionLevel( Contact, PermissionLevel);
      }
    }
  }
}
