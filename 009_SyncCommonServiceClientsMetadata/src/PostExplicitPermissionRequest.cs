/*
 * Carries the values for creating an explicit permission on one file system object: its type and
 * level, plus an optional expiration date and password. All values are set once in the constructor
 * and exposed as read-only properties.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.ExplicitPermissions;
namespace Sync.Common.ServiceClients.Metadata
{
    public class PostExplicitPermissionRequest
    {
        public PostExplicitPermissionRequest(string fileSystemObjectId, ExplicitPermissionType type, ExplicitPermissionLevel level, DateTime? expirationDate, string password)
        {
            // Only the object ID goes through a Guard check; type and level are enum values, and
            // the expiration date and password may be null.
            Guard.NotNullOrEmpty(fileSystemObjectId, nameof(fileSystemObjectId));

            this.FileSystemObjectId = fileSystemObjectId;
            this.Type = type;
            this.Level = level;
            this.ExpirationDate = expirationDate;
            this.Password = password;
        }

        public string FileSystemObjectId { get; private set; }

        public ExplicitPermissionType Type { get; private set; }

        public ExplicitPermissionLevel Level { get; private set; }

        public DateTime? ExpirationDate { get; private set; }

        public string Password { get; private set; }
    }
}
