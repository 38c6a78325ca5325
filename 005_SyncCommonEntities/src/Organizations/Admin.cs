/*
 * Immutable admin record holding an identity, an access code and an optional disk usage figure,
 * plus a fluent Builder for making and editing copies. GetBuilder starts from an empty builder.
 * ToBuilder seeds a builder from an existing Admin, so a caller can change one field and Build a
 * new instance while the original stays as it was.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.Entities.Organizations
{
    public class Admin
    {
        public Admin(GuidIdentity identity, string accessCode, long? diskUsageBytes)
        {
            // Identity is the only argument guarded; access code and disk usage may be null.
            Guard.NotNull(identity, "identity");

            Identity = identity;
            AccessCode = accessCode;
            DiskUsageBytes = diskUsageBytes;
        }

        public GuidIdentity Identity { get; private set; }
        public string AccessCode { get; private set; }
        public long? DiskUsageBytes { get; private set; }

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
            private GuidIdentity identity;
            private string accessCode;
            private long? diskUsageBytes;

            public Builder()
            {
            }

            public Builder(Admin admin)
            {
                Guard.NotNull(admin, "admin");

                identity = admin.Identity;
                accessCode = admin.AccessCode;
                diskUsageBytes = admin.DiskUsageBytes;
            }

            public Builder WithIdentity(GuidIdentity identity)
            {
                this.identity = identity;
                return this;
            }

            public Builder WithAccessCode(string accessCode)
            {
                this.accessCode = accessCode;
                return this;
            }

            public Builder WithDiskUsageBytes(long? diskUsageBytes)
            {
                this.diskUsageBytes = diskUsageBytes;
                return this;
            }

            public Admin Build()
            {
                // A builder that never set an identity passes null here, so the constructor's
                // guard is reached at Build time, not at any With call.
                return new Admin(identity, accessCode, diskUsageBytes);
            }
        }
    }
}
