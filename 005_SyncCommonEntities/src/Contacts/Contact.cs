/*
 * Defines the abstract base for people in the synchronisation service: six read-only contact
 * fields, value equality over them, and a generic fluent builder that derived builders extend.
 * Fields are set once in the protected constructor, and nothing in this class changes them
 * afterwards. Equality requires the exact same runtime type, then compares the six fields, and the
 * hash code mixes the same fields, so the two agree. BuilderBase holds a mutable copy of the same
 * fields; a derived builder reads them back when it creates its own immutable instance.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;
using System;

namespace Sync.Common.Entities.Contacts
{
    public abstract class Contact
    {
        public abstract ContactType Type { get; }

        public GuidIdentity Identity { get; private set; }
        public string Email { get; private set; }
        public string DisplayName { get; private set; }
        public int OrganizationID { get; private set; }
        public string Department { get; private set; }
        public string JobTitle { get; private set; }

        // Constructor might throw exceptions.
        protected Contact(GuidIdentity identity,
                          string email,
                          string displayName,
                          int organizationID,
                          string department,
                          string jobTitle)
        {
            // Display name is the only argument checked here; the other strings and the identity
            // may be null, and Equals, GetHashCode and ToString all accept null fields.
            Guard.NotNull(displayName, "displayName");
            Identity = identity;
            Email = email;
            DisplayName = displayName;
            OrganizationID = organizationID;
            Department = department;
            JobTitle = jobTitle;
        }

        public static bool operator ==(Contact left, Contact right)
        {
            // The static object.Equals returns true for two nulls and false for one null, and
            // otherwise calls the virtual Equals(object) below, so derived overrides still apply.
            return Equals(left, right);
        }

        public static bool operator !=(Contact left, Contact right)
        {
            return !Equals(left, right);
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

            // An exact runtime type match is required, so a derived contact never equals an
            // instance of a different subclass with the same field values; this also keeps Type
            // out of the comparison.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            // Picks the protected Contact overload, which expects a non-null argument; the null
            // check above ensures that.
            return Equals((Contact)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 397 and XORs in the next field, so field order matters;
                // unchecked lets overflow wrap silently, and a null field adds 0.
                var hashCode = (Identity != null ? Identity.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Email != null ? Email.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (OrganizationID);
                hashCode = (hashCode * 397) ^ (Department != null ? Department.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (JobTitle != null ? JobTitle.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return String.Format("Type: {0}, Identity: {1}, Email: {2}, DisplayName: {3}, OrganizationID: {4}, Department: {5}, JobTitle: {6}",
                                 Type, Identity, Email, DisplayName, OrganizationID, Department, JobTitle);
        }

        protected bool Equals(Contact other)
        {
            // Static Equals is null-safe for the identity, and the static string.Equals compares
            // ordinally and case-sensitively, with two nulls counting as equal.
            return Equals(Identity, other.Identity)
                   && string.Equals(Email, other.Email)
                   && string.Equals(DisplayName, other.DisplayName)
                   && OrganizationID == other.OrganizationID
                   && string.Equals(Department, other.Department)
                   && string.Equals(JobTitle, other.JobTitle);
        }

        /// <summary>
        /// The self-referencing type parameter lets every With method return the derived builder,
        /// so calls such as GetBuilder().WithEmail(x).WithRoles(y) keep access to derived methods.
        /// </summary>
        public abstract class BuilderBase<TBuilder>
            where TBuilder : BuilderBase<TBuilder>
        {
            /// <summary>
            /// The derived builder returns itself here; the base cannot return "this" as TBuilder
            /// without a cast.
            /// </summary>
            protected abstract TBuilder BuilderInstance { get; }

            /// <summary>
            /// The setters are private, so these values change only through the With methods or the
            /// copying constructor, and a derived Build method reads them through the protected
            /// getters.
            /// </summary>
            protected GuidIdentity Identity { get; private set; }
            protected string Email { get; private set; }
            protected string DisplayName { get; private set; }
            protected int OrganizationID { get; private set; }
            protected string Department { get; private set; }
            protected string JobTitle { get; private set; }

            // Default constructor defined explicitly because we have another constructor defined below.
            protected BuilderBase()
            {
            }

            protected BuilderBase(Contact contact)
            {
                // Runs before any field is read, so a null source cannot reach the assignments
                // below.
                Guard.NotNull(contact, "contact");
                Identity = contact.Identity;
                Email = contact.Email;
                DisplayName = contact.DisplayName;
                OrganizationID = contact.OrganizationID;
                Department = contact.Department;
                JobTitle = contact.JobTitle;
            }

            public TBuilder WithIdentity(GuidIdentity identity)
            {
                this.Identity = identity;
                return BuilderInstance;
            }

            public TBuilder WithEmail(string email)
            {
                this.Email = email;
                return BuilderInstance;
            }

            public TBuilder WithDisplayName(string displayName)
            {
                this.DisplayName = displayName;
                return BuilderInstance;
            }

            public TBuilder WithOrganizationID(int organizationID)
            {
                this.OrganizationID = organizationID;
                return BuilderInstance;
            }

            public TBuilder WithDepartment(string department)
            {
                this.Department = department;
                return BuilderInstance;
            }

            public TBuilder WithJobTitle(string jobTitle)
            {
                this.JobTitle = jobTitle;
                return BuilderInstance;
            }
        }
    }
}
