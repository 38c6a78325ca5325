/*
 * Immutable set of three integer limits on versions and trashed files, plus a flag for permanent
 * deletion.
 */
namespace Sync.Common.Entities
{
    public class UserPolicy
    {
        /// <summary>
        /// Chains to the full constructor with -1 for every limit and false for
        /// CanPermanentlyDelete.
        /// </summary>
        public UserPolicy()
            : this(-1, -1, -1, false)
        {
        }

        public UserPolicy(int versionCountLimit, int versionAgeLimit, int trashedFileAgeLimit, bool canPermanentlyDelete)
        {
            VersionCountLimit = versionCountLimit;
            VersionAgeLimit = versionAgeLimit;
            TrashedFileAgeLimit = trashedFileAgeLimit;
            CanPermanentlyDelete = canPermanentlyDelete;
        }

        public int VersionCountLimit { get; private set; }

        public int VersionAgeLimit { get; private set; }

        public int TrashedFileAgeLimit { get; private set; }

        public bool CanPermanentlyDelete { get; private set; }
    }
}
