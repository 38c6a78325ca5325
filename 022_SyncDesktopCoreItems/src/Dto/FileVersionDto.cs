namespace Sync.Desktop.Core.Items.Dto
{
	/// <summary>Represents <see cref="IFileVersion"/>'s specific DTO class.</summary>
    public class FileVersionDto : ItemVersionDto<FileMetadata>
    {
    }
}
