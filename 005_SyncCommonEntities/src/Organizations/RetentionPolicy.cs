/*
 * Immutable set of four optional retention settings with a fluent Builder. The constructor accepts
 * any combination of nulls and does no range checking, so zero or negative limits are stored as
 * given. ToBuilder copies all four values into a builder, so one limit can be changed and a new
 * policy built without altering the original.
 */
using Sync.Common.Contracts;

namespace Sync.Common.Entities.Organizations
{
    public class RetentionPolicy
    {
        public RetentionPolicy(
            int? versionCountLimit, int? versionAgeLimit, 
            int? trashedFileAgeLimit, bool? isPurgeOnlyAllowedForAdmin)
        {
            VersionCountLimit = versionCountLimit;
            VersionAgeLimit = versionAgeLimit;
            TrashedFileAgeLimit = trashedFileAgeLimit;
            IsPurgeOnlyAllowedForAdmin = isPurgeOnlyAllowedForAdmin;
        }

        public int? VersionCountLimit { get; private set; }
        public int? VersionAgeLimit { get; private set; }
        public int? TrashedFileAgeLimit { get; private set; }
        public bool? IsPurgeOnlyAllowedForAdmin { get; private set; }

        public static Builder GetBuilder()
        {
            return new Builder();
        }

        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        /// <summary>
        /// Each With method overwrites its field, null included, and returns this builder for
        /// chaining.
        /// </summary>
        public class Builder
        {
            private int? versionCountLimit;
            private int? versionAgeLimit;
            private int? trashedFileAgeLimit;
            private bool? isPurgeOnlyAllowedForAdmin;

            public Builder()
            {
            }

            /// <summary>
            /// Only the source policy itself is guarded; its four values are copied even when they
            /// are null.
            /// </summary>
            public Builder(RetentionPolicy retentionPolicy)
            {
                Guard.NotNull(retentionPolicy, "retentionPolicy");

                versionCountLimit = retentionPolicy.VersionCountLimit;
                versionAgeLimit = retentionPolicy.VersionAgeLimit;
                trashedFileAgeLimit = retentionPolicy.TrashedFileAgeLimit;
                isPurgeOnlyAllowedForAdmin = retentionPolicy.IsPurgeOnlyAllowedForAdmin;
            }

            public Builder WithVersionCountLimit(int? versionCountLimit)
            {
                this.versionCountLimit = versionCountLimit;

                return this;
            }

            public Builder WithVersionAgeLimit(int? versionAgeLimit)
            {
                this.versionAgeLimit = versionAgeLimit;

                return this;
            }

            public Builder WithTrashedFileAgeLimit(int? trashedFileAgeLimit)
            {
                this.trashedFileAgeLimit = trashedFileAgeLimit;

                return this;
            }

            public Builder WithPurgeOnlyAllowedForAdmin(bool? isPurgeOnlyAllowedForAdmin)
            {
                this.isPurgeOnlyAllowedForAdmin = isPurgeOnlyAllowedForAdmin;

                return this;
            }

            /// <summary>
            /// Every Build call yields a separate instance, so the builder can be reused after
            /// changing a field.
            /// </summary>
            public RetentionPolicy Build()
            {
                return new RetentionPolicy(
                    versionCountLimit, versionAgeLimit, trashedFileAgeLimit, isPurgeOnlyAllowedForAdmin);
            }
        }
    }
}
