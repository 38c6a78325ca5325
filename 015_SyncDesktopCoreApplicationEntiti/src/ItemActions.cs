/*
 * Carries eleven yes/no flags that say which commands the user may run on an item, such as opening
 * its page, sharing, locking, or showing versions and comments. It is a mutable value object: two
 * instances are equal only when every flag matches, and the hash is built from the same flags.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public class ItemActions
    {
        public bool CanOpenItemPage
        {
            get;
            set;
        }

        public bool CanShareInternally
        {
            get;
            set;
        }

        public bool CanManageInternalShare
        {
            get;
            set;
        }

        public bool CanShareExternally
        {
            get;
            set;
        }

        public bool CanStopInternalSharing
        {
            get;
            set;
        }

        public bool CanLeaveInternalShare
        {
            get;
            set;
        }

        public bool CanLock
        {
            get;
            set;
        }

        public bool CanUnlock
        {
            get;
            set;
        }

        public bool CanRequestUnlock
        {
            get;
            set;
        }

        public bool CanShowVersions
        {
            get;
            set;
        }

        public bool CanShowComments
        {
            get;
            set;
        }

        public static bool operator ==(ItemActions left, ItemActions right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ItemActions left, ItemActions right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a plain ItemActions.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ItemActions)obj);
        }

        public override int GetHashCode()
        {
            // Folds the flags in declaration order, multiplying by 397 before each XOR, where bool
            // hashes to 1 for true and 0 for false. All flags false gives 0. Only CanShowComments
            // true gives 1. Only CanShowVersions true gives 1 * 397 = 397.
            return (((((((((CanOpenItemPage.GetHashCode() * 397 ^
                            CanShareInternally.GetHashCode()) * 397 ^
                           CanManageInternalShare.GetHashCode()) * 397 ^
                          CanShareExternally.GetHashCode()) * 397 ^
                         CanStopInternalSharing.GetHashCode()) * 397 ^
                        CanLeaveInternalShare.GetHashCode()) * 397 ^
                       CanLock.GetHashCode()) * 397 ^
                      CanUnlock.GetHashCode()) * 397 ^
                     CanRequestUnlock.GetHashCode()) * 397 ^
                    CanShowVersions.GetHashCode()) * 397 ^
                   CanShowComments.GetHashCode();
        }

        protected bool Equals(ItemActions other)
        {
            // A new flag must be added both here and in GetHashCode; otherwise instances that
            // differ only in that flag would compare equal.
            return CanOpenItemPage.Equals(other.CanOpenItemPage) && CanShareInternally.Equals(other.CanShareInternally) && CanManageInternalShare.Equals(other.CanManageInternalShare) && CanShareExternally.Equals(other.CanShareExternally) && CanStopInternalSharing.Equals(other.CanStopInternalSharing) && CanLeaveInternalShare.Equals(other.CanLeaveInternalShare) && CanLock.Equals(other.CanLock) && CanUnlock.Equals(other.CanUnlock) && CanRequestUnlock.Equals(other.CanRequestUnlock) && CanShowVersions.Equals(other.CanShowVersions) && CanShowComments.Equals(other.CanShowComments);
        }
    }
}
