/*
 * Carries an item version's state, metadata and optional revision as settable values.
 */
namespace Sync.Desktop.Core.Items.Dto
{
    public interface IItemVersionDto
    {
        ItemVersionState State { get; set; }
        FileSystemEntryMetadata Metadata { get; set; }
        long? Revision { get; set; }
    }
}
