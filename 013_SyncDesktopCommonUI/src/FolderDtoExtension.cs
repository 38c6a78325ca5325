/*
 * Gives a folder's display name: the LinkPath name when LinkPath is set, otherwise the name of the
 * mapping's server path.
 */
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Common.UI
{
	public static class FolderDtoExtension
	{
		public static string GetEffectiveName(this FolderDto folderDto)
		{
			return folderDto.LinkPath != null ? folderDto.LinkPath.Name : folderDto.PathMapping.ServerPath.Name;
		}
	}
}
