/*
 * Carries the values for patching an explicit permission on one file system object: an expiration
 * date and a password, both fixed at construction.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Common.ServiceClients.Metadata
{
    public class PatchExplicitPermissionRequest
    {
        public PatchExplicitPermissionRequest(string fileSystemObjectId, DateTime? expirationDate, string password)
        {
            // Only the object ID is checked here; the expiration date and password may be null.
            Guard.NotNullOrEmpty(fileSystemObjectId, nameof(fileSystemObjectId));

            this.FileSystemObjectId = fileSystemObjectId;
            this.ExpirationDate = expirationDate;
            this.Password = password;
        }

        public string FileSystemObjectId { get; private set; }

        public DateTime? ExpirationDate { get; private set; }

        public string Password { get; private set; }
    }
}
