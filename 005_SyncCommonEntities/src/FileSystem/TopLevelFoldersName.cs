using Sync.Common.Utils.Attributes;

namespace Sync.Common.Entities.FileSystem
{
	public enum TopLevelFoldersName
	{
		[StringValue("filesync")] FileSync = 1,
		[StringValue("desktop")] Desktop,
		[StringValue("documents")] Documents,
		[StringValue("attachments")] Attachments,
		[StringValue("downloads")] Downloads,
		[StringValue("music")] Music,
		[StringValue("pictures")] Pictures,
		[StringValue("videos")] Videos
	}
}
