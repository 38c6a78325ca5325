/*
 * Describes a group contact, whose type is always Group and which lists its members' identities. A
 * Builder, got from GetBuilder or ToBuilder, carries the contact fields through BuilderBase plus
 * the member list, and Build creates a new Group from them.
 */
using System.Collections.Generic;
using System.Linq;

using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Groups
{
    public class Group : Contact
    {
        public Group(GuidIdentity identity, string email, string displayName, int organizationID, string department, string jobTitle,
            IEnumerable<GuidIdentity> memberIdentities)
            : base(identity, email, displayName, organizationID, department, jobTitle)
        {
            // A null member list becomes empty, and ToArray copies the input, so later changes to
            // the caller's collection do not reach the group.
            MemberIdentities = (memberIdentities ?? Enumerable.Empty<GuidIdentity>()).ToArray();
        }

        public override ContactType Type
        {
            get { return ContactType.Group; }
        }

        public IEnumerable<GuidIdentity> MemberIdentities { get; private set; }

        public static Builder GetBuilder()
        {
            return new Builder();
        }

        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        public new class Builder : BuilderBase<Builder>
        {
            private IEnumerable<GuidIdentity> memberIdentities;

            public Builder() {}

            public Builder(Group group) : base(group)
            {
                // The builder starts from the group's member array; Build copies it again through
                // the constructor.
                memberIdentities = group.MemberIdentities;
            }

            /// <summary>
            /// Gives BuilderBase this instance as the concrete Builder.
            /// </summary>
            protected override Builder BuilderInstance
            {
                get { return this; }
            }

            public Builder WithMemberIdentities(IEnumerable<GuidIdentity> memberIdentities)
            {
                this.memberIdentities = memberIdentities;
                return this;
            }

            public Group Build()
            {
                return new Group(Identity, Email, DisplayName, OrganizationID, Department, JobTitle, memberIdentities);
            }
        }
    }
}
