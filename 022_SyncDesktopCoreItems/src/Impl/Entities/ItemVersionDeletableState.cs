/*
 * Byte-sized three-way answer on whether an item version may be deleted.
 */
namespace Sync.Desktop.Core.Items.Impl.Entities
{
    public enum ItemVersionDeletableState : byte
    {
        CannotDelete,
        CanDelete,
        Undetermined,
    }
}
