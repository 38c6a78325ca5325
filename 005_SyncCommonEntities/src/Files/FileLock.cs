/*
 * Holds one immutable flag, IsStrict, fixed when the lock is constructed.
 */
namespace Sync.Common.Entities.Files
{
    public class FileLock
    {
        public FileLock(bool isStrict)
        {
            IsStrict = isStrict;
        }

        public bool IsStrict { get; private set; }
    }
}
