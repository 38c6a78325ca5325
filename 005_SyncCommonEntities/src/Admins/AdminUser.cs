/*
 * Extends the base contact with an administrator kind that carries an external identity and a set
 * of roles. The constructor turns null roles into an empty set and stores any other roles as a
 * sorted array, so role order does not affect equality or hashing. Equality and hash code first
 * defer to the base fields, then add the external identity and the roles in sequence. The nested
 * builder either starts empty or copies an existing administrator, and Build runs the constructor
 * again, so every built instance goes through the same normalisation.
 */
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;
using Sync.Common.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sync.Common.Entities.Admins
{
    public class AdminUser : Contact
    {
        #region Properties

        public override ContactType Type { get { return ContactType.AdminUser; } }
        public GuidIdentity ExternalIdentity { get; private set; }
        public IEnumerable<AdminUserRole> Roles { get; private set; }

        #endregion

        #region Constructors

        // Constructor might throw exceptions.
        public AdminUser(GuidIdentity identity,
            string email,
            string displayName,
            int organizationID,
            GuidIdentity externalIdentity,
            IEnumerable<AdminUserRole> roles)
            : base(identity,
                email,
                displayName,
                organizationID,
                department: null,
                jobTitle: null)
        {
            ExternalIdentity = externalIdentity;
            // Sorting makes roles given as [B, A] and [A, B] produce the same array, which
            // SequenceEqual and the hash fold rely on; duplicates are kept, and ToArray keeps
            // later changes to the caller's sequence out of this instance.
            Roles = roles == null
                        ? Enumerable.Empty<AdminUserRole>()
                        : roles
                            .OrderBy(role => role)
                            .ToArray();
        }

        #endregion

        #region Implementation

        public static bool operator ==(AdminUser left, AdminUser right)
        {
            // Gives the same result as the base operator: the static Equals dispatches to the
            // virtual Equals(AdminUser) path.
            return Equals(left, right);
        }

        public static bool operator !=(AdminUser left, AdminUser right)
        {
            return !Equals(left, right);
        }

        public static Builder GetBuilder()
        {
            return new Builder();
        }

        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((AdminUser)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (ExternalIdentity != null ? ExternalIdentity.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ GetRolesHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return String.Format("{0}, ExternalIdentity: {1}, Roles: {2}", base.ToString(), ExternalIdentity, String.Join(", ", Roles));
        }

        protected bool Equals(AdminUser other)
        {
            // base.Equals(other) resolves to the base's protected Equals(Contact) overload, not
            // Equals(object), so it compares fields and does not recurse.
            return base.Equals(other)
                   && ExternalIdentity == other.ExternalIdentity
                   && Roles.SequenceEqual(other.Roles);
        }

        private int GetRolesHashCode()
        {
            // Same multiply-and-XOR fold as the base hash; no roles gives 0, and a single role
            // with hash h gives 0*397 ^ h = h.
            return Roles.Aggregate(0, (result, role) => (result * 397) ^ role.GetHashCode());
        }

        #endregion

        #region Inner Types

        public class Builder : BuilderBase<Builder>
        {
            #region Properties

            protected override Builder BuilderInstance { get { return this; } }
            private GuidIdentity externalIdentity;
            private IEnumerable<AdminUserRole> roles;

            #endregion

            #region Constructors

            public Builder()
            {
            }

            public Builder(AdminUser adminUser)
                : base(adminUser)
            {
                // The base constructor has already rejected null before this runs.
                Guard.NotNull(adminUser, "adminUser");
                this.externalIdentity = adminUser.ExternalIdentity;
                // The already sorted array is shared by reference; Build copies and sorts it again
                // into a new array.
                this.roles = adminUser.Roles;
            }

            #endregion

            #region Methods

            public Builder WithExternalIdentity(GuidIdentity externalIdentity)
            {
                this.externalIdentity = externalIdentity;
                return this;
            }

            public Builder WithRoles(IEnumerable<AdminUserRole> roles)
            {
                // Only the reference is stored; sorting and copying happen at Build, so changes to
                // the sequence before then are included.
                this.roles = roles;
                return this;
            }

            /// <summary>
            /// Each call creates a new instance from the builder's current values, so one builder
            /// can produce several administrators.
            /// </summary>
            public AdminUser Build()
            {
                // Constructor might throw exceptions.
                return new AdminUser(Identity,
                    Email,
                    DisplayName,
                    OrganizationID,
                    externalIdentity,
                    roles);
            }

            #endregion
        }

        #endregion
    }
}
