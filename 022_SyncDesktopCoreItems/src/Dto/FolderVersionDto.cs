namespace Sync.Desktop.Core.Items.Dto
{
	/// <summary>Represents <see cref="IFolderVersion"/>'s specific DTO class.</summary>
    public class FolderVersionDto : ItemVersionDto<FolderMetadata>
    {
    }
}
