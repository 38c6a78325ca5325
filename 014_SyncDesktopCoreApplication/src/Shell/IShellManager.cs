/*
 * Shell queries for one local path, given as a LocalPath. They return item info, an item page URL
 * for a given action, file sync info optionally including coeditors, the sharing state, and an
 * item DTO.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Application.Entities.Shell;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Application.Shell {
	public interface IShellManager {
		ShellItemInfo GetShellItemInfo(LocalPath localPath);
		Uri GetShellItemPageUrl(LocalPath localPath, ItemPageAction action);
		FileSyncInfo GetFileSyncInfo(LocalPath localPath, bool includeCoeditors);
		SharingState GetSharingState(LocalPath localPath);
		ItemDto GetItemDto(LocalPath localPath);
	}
}
