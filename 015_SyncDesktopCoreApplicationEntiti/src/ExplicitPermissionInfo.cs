/*
 * Represents a share link: its identifier, URL, optional password, the shared item's path and an
 * optional expiry. Identifier, URL and path must be non-empty, while password and expiration may
 * be null. Equality and hashing both treat every string case-insensitively with the invariant
 * culture, so the two stay consistent when instances are used in dictionaries and sets.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Application.Entities
{
    public class ExplicitPermissionInfo
    {
        public ExplicitPermissionInfo(string id, string url, string password, string path, DateTime? expirationDate)
        {
            Guard.NotNullOrEmpty(id, "id");
            Guard.NotNullOrEmpty(path, "path");
            Guard.NotNullOrEmpty(url, "url");

            ExpirationDate = expirationDate;
            ID = id;
            Url = url;
            Path = path;
            Password = password;
        }

        public string ID
        {
            get; 
            private set;
        }

        public string Url
        {
            get; 
            private set;
        }

        public string Password
        {
            get;
            private set;
        }

        public string Path
        {
            get;
            private set;
        }

        public DateTime? ExpirationDate
        {
            get;
            private set;
        }

        public static bool operator ==(ExplicitPermissionInfo left, ExplicitPermissionInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ExplicitPermissionInfo left, ExplicitPermissionInfo right)
        {
            return !Equals(left, right);
        }

        public override int GetHashCode()
        {
            // Each string is hashed with the same ignore-case comparer that Equals uses, so links
            // that differ only in letter case get the same hash. A null string adds 0, and only
            // Password can be null once the constructor guards have passed.
            return ((((ID != null
                           ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(ID)
                           : 0) * 397 ^
                      (Url != null
                           ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Url)
                           : 0)) * 397 ^
                     (Password != null
                          ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Password)
                          : 0)) * 397 ^
                    (Path != null
                         ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Path)
                         : 0)) * 397 ^
                   ExpirationDate.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // This is a reference comparison, because obj is typed object and the overloaded
            // operator does not apply.
            if (this == obj)
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ExplicitPermissionInfo)obj);
        }

        protected bool Equals(ExplicitPermissionInfo other)
        {
            // Password is compared ignoring case like the other strings, so passwords that differ
            // only in letter case count as equal. The nullable dates match when both are null or
            // both hold the same value.
            return string.Equals(ID, other.ID, StringComparison.InvariantCultureIgnoreCase) && string.Equals(Url, other.Url, StringComparison.InvariantCultureIgnoreCase) && string.Equals(Password, other.Password, StringComparison.InvariantCultureIgnoreCase) && string.Equals(Path, other.Path, StringComparison.InvariantCultureIgnoreCase) && ExpirationDate.Equals(other.ExpirationDate);
        }
    }
}
