/*
 * Extends the contact record with the user's kind, organizational unit, two status values, the
 * right to invite external users and the last password change. Instances never change. To get a
 * modified user, ToBuilder copies every value into a nested Builder; its With methods overwrite
 * single values, and Build calls the full constructor again, so the type check runs on every
 * build. Equality, hashing and ToString each start from the Contact result and then add the user
 * fields. The operators route through Equals(object), which requires an exact type match.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Users
{
    /// <summary>
    /// Read-only DTO for Portal Owner/Admin user object.
    /// </summary>
    /// <seealso cref="Contact" />
    public class User : Contact
    {
        /// <summary>
        /// Gets the type of a contact.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override Entities.Contacts.ContactType Type => type;

        /// <summary>
        /// Gets the organizational unit identifier.
        /// </summary>
        /// <value>
        /// The organizational unit identifier.
        /// </value>
        public int? OrganizationalUnitID { get; private set; }

        /// <summary>
        /// Gets the status of a user.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public UserStatus Status { get; private set; }

        /// <summary>
        /// Gets the service status.
        /// </summary>
        /// <value>
        /// The service status.
        /// </value>
        public UserServiceStatus ServiceStatus { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this user can invite external users.
        /// </summary>
        /// <value>
        /// <c>true</c> if this user can invite external users; otherwise, <c>false</c>.
        /// </value>
        public bool? CanInviteExternalUsers { get; private set; }

        /// <summary>
        /// Gets the last password change date.
        /// </summary>
        /// <value>
        /// The last password change date.
        /// </value>
        public DateTime? LastPasswordChangeDate { get; private set; }

        /// <summary>
        /// Backing value for the overridden Type. It is set once in either constructor, and both
        /// constructors accept only RegularUser, ExternalUser or AdminUser for it.
        /// </summary>
        private readonly Entities.Contacts.ContactType type;

        /// <summary>
        /// Gets the builder instance.
        /// </summary>
        /// <returns>The builder instance.</returns>
        public static Builder GetBuilder()
        {
            // A new builder starts with default values for every user field, including type. Build
            // therefore passes the constructor's check only if a type is set with WithType or the
            // enum's default value is one of the three accepted kinds.
            return new Builder();
        }

        /// <summary>
        /// Creates a new builder based on this instance.
        /// </summary>
        /// <returns>The builder instance.</returns>
        public Builder ToBuilder()
        {
            // The builder receives a copy of every value, so changing the builder never changes
            // this user.
            return new Builder(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="User" /> class.
        /// </summary>
        /// <param name="identity">The identity of a contact.</param>
        /// <param name="email">The email address.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="type">The type of a user.</param>
        /// <param name="organizationID">The organization identifier.</param>
        /// <param name="department">The department.</param>
        /// <param name="jobTitle">The job title.</param>
        /// <param name="organizationalUnitID">The organizational unit identifier.</param>
        /// <param name="status">The status of a user.</param>
        /// <param name="serviceStatus">The service status.</param>
        /// <param name="canInviteExternalUsers">Can current user invite external users.</param>
        /// <param name="lastPasswordChangeDate">Last password change date.</param>
        public User(GuidIdentity identity, string email, string displayName, Entities.Contacts.ContactType type, int organizationID, string department, string jobTitle, int? organizationalUnitID, UserStatus status, UserServiceStatus serviceStatus, bool? canInviteExternalUsers, DateTime? lastPasswordChangeDate) : base(identity, email, displayName, organizationID, department, jobTitle)
        {
            Guard.NotNull(identity, nameof(identity));
            // Any contact type other than the three user kinds fails here. A builder carrying such
            // a type hits the same check when Build calls this constructor.
            Guard.Requires(type == Entities.Contacts.ContactType.RegularUser || type == Entities.Contacts.ContactType.ExternalUser || type == Entities.Contacts.ContactType.AdminUser, nameof(type), $"value '{type}' not in range [RegularUser, ExternalUser, AdminUser]");
            this.type = type;
            OrganizationalUnitID = organizationalUnitID;
            Status = status;
            ServiceStatus = serviceStatus;
            CanInviteExternalUsers = canInviteExternalUsers;
            // Every nullable value is stored as given, so null passes through to the properties
            // unchanged.
            LastPasswordChangeDate = lastPasswordChangeDate;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="User" /> class.
        /// </summary>
        /// <param name="identity">The identity of a contact.</param>
        /// <param name="email">The email address.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="type">The type of a user.</param>
        /// <param name="department">The department.</param>
        /// <param name="jobTitle">The job title.</param>
        public User(GuidIdentity identity, string email, string displayName, Entities.Contacts.ContactType type, string department, string jobTitle) : base(identity, email, displayName, 0, department, jobTitle)
        {
            Guard.NotNull(identity, nameof(identity));
            // Same type check as the full constructor, repeated because this constructor does not
            // chain to it.
            Guard.Requires(type == Entities.Contacts.ContactType.RegularUser || type == Entities.Contacts.ContactType.ExternalUser || type == Entities.Contacts.ContactType.AdminUser, nameof(type), $"value '{type}' not in range [RegularUser, ExternalUser, AdminUser]");
            this.type = type;
        }

        #region Builder

        /// <summary>
        /// Builder for <see cref="User" /> class.
        /// </summary>
        public class Builder : BuilderBase<Builder>
        {
            /// <summary>
            /// These fields mirror the user-specific properties. The identity, email, display name,
            /// organization, department and job title that Build reads come from BuilderBase.
            /// </summary>
            private Entities.Contacts.ContactType type;
            private int? organizationalUnitID;
            private UserStatus status;
            private UserServiceStatus serviceStatus;
            private bool? canInviteExternalUsers;
            private DateTime? lastPasswordChangeDate;

            /// <summary>
            /// Initializes a new instance of the <see cref="Builder"/> class.
            /// </summary>
            public Builder()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Builder"/> class.
            /// </summary>
            /// <param name="user">The read only contact object.</param>
            public Builder(User user) : base(user)
            {
                Guard.NotNull(user, nameof(user));
                // Reading the public Type property returns the stored type field, so a copied
                // builder rebuilds a user of the same kind.
                type = user.Type;
                organizationalUnitID = user.OrganizationalUnitID;
                status = user.Status;
                serviceStatus = user.ServiceStatus;
                canInviteExternalUsers = user.CanInviteExternalUsers;
                lastPasswordChangeDate = user.LastPasswordChangeDate;
            }

            /// <summary>
            /// Gets a value indicating how to return from setters.
            /// </summary>
            /// <value>
            /// The builder instance for a builder subclass.
            /// </value>
            protected override Builder BuilderInstance => this;

            /// <summary>
            /// Initializes the builder with type.
            /// </summary>
            /// <param name="type">The type to set.</param>
            /// <returns>
            /// The builder instance.
            /// </returns>
            public Builder WithType(Entities.Contacts.ContactType type)
            {
                // There is no check here. An unsupported type is caught only when Build runs the
                // constructor.
                this.type = type;
                return this;
            }

            /// <summary>
            /// Initializes the builder with organizational unit identifier.
            /// </summary>
            /// <param name="organizationalUnitID">The organizational unit identifier to set.</param>
            /// <returns>
            /// The builder instance.
            /// </returns>
            public Builder WithOrganizationalUnitID(int? organizationalUnitID)
            {
                // Null is stored as is and comes out of Build as a null OrganizationalUnitID.
                this.organizationalUnitID = organizationalUnitID;
                return this;
            }

            /// <summary>
            /// Initializes the builder with status.
            /// </summary>
            /// <param name="status">The status to set.</param>
            /// <returns>
            /// The builder instance.
            /// </returns>
            public Builder WithStatus(UserStatus status)
            {
                this.status = status;
                return this;
            }

            /// <summary>
            /// Initializes the builder with status.
            /// </summary>
            /// <param name="serviceStatus">The status of service.</param>
            /// <returns>
            /// The builder instance.
            /// </returns>
            public Builder WithServiceStatus(UserServiceStatus serviceStatus)
            {
                this.serviceStatus = serviceStatus;
                return this;
            }

            /// <summary>
            /// With can current user invite external users.
            /// </summary>
            /// <param name="canInviteExternalUsers">The can invite.</param>
            /// <returns>
            /// The builder instance.
            /// </returns>
            public Builder WithCanInviteExternalUsers(bool? canInviteExternalUsers)
            {
                // Null is kept, so the built user reports no value for this right.
                this.canInviteExternalUsers = canInviteExternalUsers;
                return this;
            }

            /// <summary>
            /// With last password change date.
            /// </summary>
            /// <param name="lastPasswordChangeDate">The last date.</param>
            /// <returns>
            /// The builder instance.
            /// </returns>
            public Builder WithLastPasswordChangeDate(DateTime? lastPasswordChangeDate)
            {
                // Like the other setters, this returns the same builder so calls can be chained.
                this.lastPasswordChangeDate = lastPasswordChangeDate;
                return this;
            }

            /// <summary>
            /// Builds this instance.
            /// </summary>
            /// <returns>
            /// The build object.
            /// </returns>
            public User Build()
            {
                // Each call creates a new User from the builder's current values, so one builder
                // can produce several users. Changing the builder afterwards does not affect users
                // that were already built.
                return new User(Identity, Email, DisplayName, type, OrganizationID, Department, JobTitle, organizationalUnitID, status, serviceStatus, canInviteExternalUsers, lastPasswordChangeDate);
            }
        }
        #endregion

        #region Comparison

        /// <summary>
        /// Compares user with other to check the value equality.
        /// </summary>
        /// <param name="left">The first <see cref="User"/> instance.</param>
        /// <param name="right">The second <see cref="User"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is the same as the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(User left, User right)
        {
            // object.Equals handles null operands before the Equals(object) override runs.
            return Equals(left, right);
        }

        /// <summary>
        /// Compares user with other to check the value inequality.
        /// </summary>
        /// <param name="left">The first <see cref="User"/> instance.</param>
        /// <param name="right">The second <see cref="User"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is different from the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(User left, User right)
        {
            return !Equals(left, right);
        }
        #endregion

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this
        /// instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Null is rejected before GetType is called on obj.
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact runtime types must match, so a User never equals a plain Contact or a
            // subclass instance with the same values.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((User)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Starts from the Contact hash and folds in each user field as hash * 397 ^
                // valueHash. Enums are cast to their int values and null nullable values add 0.
                // For example, with a base hash of 1 and a type whose int value is 2, the first
                // step gives 1 * 397 ^ 2 = 399.
                return ((((((base.GetHashCode() * 397) ^ (int)type) * 397 ^ (int)Status) * 397 ^ (int)ServiceStatus) * 397 ^ CanInviteExternalUsers.GetHashCode()) * 397 ^ OrganizationalUnitID.GetHashCode()) * 397 ^ LastPasswordChangeDate.GetHashCode();
            }
        }

        /// <summary>
        /// Formats the User object as a string for logging purposes.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Appends the user fields to the Contact text. Null nullable values appear as empty
            // text after their labels.
            return $"{base.ToString()}, OrganizationalUnitID: {OrganizationalUnitID}, Status: {Status}, ServiceStatus: {ServiceStatus}, CanInviteExternalUsers: {CanInviteExternalUsers}, LastPasswordChangeDate: {LastPasswordChangeDate}";
        }

        /// <summary>
        /// Indicates whether the current User instance is equal to another <see cref="User"/> instance.
        /// </summary>
        /// <param name="other">An <see cref="User"/> instance to compare with this instance.</param>
        /// <returns><c>true</c> if the current instance is equal to the <paramref name="other"/> parameter; otherwise, <c>false</c>.</returns>
        protected bool Equals(User other)
        {
            // Contact's comparison runs first, and the chain stops at the first difference. The
            // lifted == on the nullable fields treats two nulls as equal and a null against a
            // value as unequal.
            return base.Equals(other) &&
                   type == other.type &&
                   OrganizationalUnitID == other.OrganizationalUnitID &&
                   Status == other.Status &&
                   ServiceStatus == other.ServiceStatus &&
                   CanInviteExternalUsers == other.CanInviteExternalUsers &&
                   LastPasswordChangeDate == other.LastPasswordChangeDate;
        }
        #endregion
    }
}
