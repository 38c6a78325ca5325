/*
 * A Contact whose Type always reports GroupMember; the constructor hands all six values, from
 * identity to job title, to the Contact base without checks of its own.
 */
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Groups
{
    public class GroupMember : Contact
    {
        public GroupMember(
            GuidIdentity identity,
            string email, string displayName, 
            int organizationID, string department,
            string jobTitle)
            : base(identity, email, displayName, organizationID, department, jobTitle)
        {
        }

        public override ContactType Type
        {
            get { return ContactType.GroupMember; }
        }
    }
}
