/*
 * Turns a failed mapping creation into one line of user text. The text is chosen by the
 * exception's Reason and sometimes carries the exception's local or server path or the application
 * display name. Related reasons share one message. A reason with no case throws ArgumentException
 * instead of returning generic text, so every new reason value needs its own case here before it
 * can reach this method.
 */
using System;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Common.UI
{
	public static class CouldNotCreateMappingReasonExtension
	{
		/// <summary>
		/// Called as an extension on the exception; it reads only Reason, LocalPath and ServerPath.
		/// </summary>
		public static string GetDisplayMessage(this CouldNotCreateMappingException exception)
		{
			switch (exception.Reason)
			{
				case CouldNotCreateMappingReason.InvalidLocalPath:
					// The path follows the period directly, with no space or line break between
					// them.
					return string.Format("Invalid local path.{0}", exception.LocalPath);
				case CouldNotCreateMappingReason.LocalConflict:
				case CouldNotCreateMappingReason.FolderAlreadyExists:
					return "Conflict with existing file found.";
				case CouldNotCreateMappingReason.LocalNotFound:
				case CouldNotCreateMappingReason.CouldNotMapNonExistingFolder:
					return "Parent folder for new item not found.";
				case CouldNotCreateMappingReason.InvalidServerPath:
					return string.Format("Invalid server path.{0}", exception.ServerPath);
				case CouldNotCreateMappingReason.ServerPermissionDenied:
				case CouldNotCreateMappingReason.CouldNotMapLinkedFolderWithoutPermissions:
					return string.Format("You have no permissions to add files into '{0}' folder.",
						exception.ServerPath);
				case CouldNotCreateMappingReason.SubfolderOfExistingMapping:
				case CouldNotCreateMappingReason.ParentIsLinked:
					// Uses a literal \r\n line break, not Environment.NewLine as the other message
					// classes do.
					return "Folder for mapping cannot be a sub-folder of another mapping.\r\nPlease choose another folder and try again.";
				case CouldNotCreateMappingReason.SyncFolderOnNotFixedDrive:
				case CouldNotCreateMappingReason.NetworkMappingLocalPath:
					return
						"Mapped folder cannot be located on a remote or shared disk. Please choose another folder and try again";
				case CouldNotCreateMappingReason.InvalidLocalSyncLocation:
				case CouldNotCreateMappingReason.PathHasReadWritePermissionProblems:
				case CouldNotCreateMappingReason.LocationNotDetected:
					return
						string.Format(
							"The destination folder {0} is unavailable. Please choose another folder and try again",
							exception.LocalPath);
				case CouldNotCreateMappingReason.RequestedFolderIsMappedToLocal:
				case CouldNotCreateMappingReason.MappingAlreadyExists:
					return
						string.Format("The File Server Folder has an existing mapping to {0}",
							CommonResources.ApplicationDisplayName);
				case CouldNotCreateMappingReason.RequestedFolderIsMappedToServer:
				case CouldNotCreateMappingReason.PathAlreadyMapped:
					return "Target folder is already mapped to a File Server. Please, choose another folder name.";
				case CouldNotCreateMappingReason.MappingExceedsMaxPathLength:
					return "Destination folder path is too long.\r\nPlease choose a path less than 260 characters in length.";
				case CouldNotCreateMappingReason.MappingContainsInvalidCharacters:
				case CouldNotCreateMappingReason.CouldNotMapUnsupportedFolder:
					 return string.Format("{0} folder name contains unsupported characters.", CommonResources.ApplicationDisplayName);
				default:
					throw new ArgumentException("Unknown mapping creation failure reason");
			}
		}
	}
}
