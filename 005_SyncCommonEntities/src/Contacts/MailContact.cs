using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Contacts
{
  /// <summary>
  /// Always reports ContactType.MailContact as its Type. Its nested Builder gathers identity,
  /// email, display name, organization, department and job title and hands them to the constructor
  /// in Build.
  /// </summary>
  public class MailContact : Contact
  {
    public MailContact(GuidIdentity identity, string email, string displayName, int organizationID, string department, string jobTitle) :
      base(identity, email, displayName, organizationID, department, jobTitle)
    {
      Guard.NotNull(identity, "identity");
    }

    public override ContactType Type
    {
      get { return ContactType.MailContact; }
    }

    public static Builder GetBuilder()
    {
      return new Builder();
    }

    public Builder ToBuilder()
    {
      return new Builder(this);
    }

    /// <summary>
    /// The new modifier hides the Builder inherited from Contact; BuilderInstance returns this,
    /// typed as MailContact.Builder, for the generic base.
    /// </summary>
    public new class Builder : BuilderBase<Builder>
    {
      public Builder() {}

      public Builder(MailContact mailContact) : base(mailContact) {}

      protected override Builder BuilderInstance
      {
        get { return this; }
      }

      public MailContact Build()
      {
        return new MailContact(Identity, Email, DisplayName, OrganizationID, Department, JobTitle);
      }
    }
  }
}
