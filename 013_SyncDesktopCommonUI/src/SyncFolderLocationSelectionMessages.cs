/*
 * Picks the error text shown while choosing a sync folder location, based on a validation result.
 * Related results share one message, and the sync folder display name is filled in where the text
 * names the folder. Every result that is not listed goes to a single "not available" message.
 * Unlike ChangeLocationDisplayHelper, this class has no case for disk space, path length or an
 * existing target folder, so those results also read as "not available".
 */
using System;
using Sync.Desktop.Core.Common.MappingsValidation;

namespace Sync.Desktop.Common.UI
{
	public sealed class SyncFolderLocationSelectionMessages
	{
		private static readonly string NotFixedDriveMessage = string.Format(
			"Folder of destination cannot be located on a remote or shared disk.{0}Please choose another folder and try again", Environment.NewLine);

		private static readonly string DestinationUnavailableMessage =
			"Folder or destination is not available anymore.";

		private static readonly string DestinationIsSubFolderMessageFormat =
			"{0} folder cannot be placed under a folder which can be backed up on this computer (e.g Documents, Desktop, etc)";

		private static readonly string LocalPathUnsupportedMessageFormat =
			"{0} folder cannot be placed under this folder as it has a space at the end of its name.  Either remove the space and try again, or select another path.";

		private static readonly string LocalOrServerPathAlreadyMappedMessage =
			"Local or server path is already mapped";

		private static readonly string LocalPathIsReparsePointMessage = "Folder cannot be a symbolic link";

		public static string GetErrorMessage(
			MappedFolderLocalValidationResult mappedFolderLocalValidationResult)
		{

			switch (mappedFolderLocalValidationResult)
			{
				case MappedFolderLocalValidationResult.DestinationOnNonFixedDrive:
				case MappedFolderLocalValidationResult.NetworkDriveIsNotSupported:
				case MappedFolderLocalValidationResult.NetworkSharesOrSubstDrivesIsNotSupported:
					return NotFixedDriveMessage;
				case MappedFolderLocalValidationResult.LocalPathIsSubfolder:
				case MappedFolderLocalValidationResult.LocalFolderIsAlreadyBeingSynchronized:
				// MappedFolderIsProhibited shares the subfolder text here, while
				// ChangeLocationDisplayHelper gives it a message of its own.
				case MappedFolderLocalValidationResult.MappedFolderIsProhibited:
					return string.Format(DestinationIsSubFolderMessageFormat, Sync.Desktop.Resources.CommonResources.SyncFolderName);
				case MappedFolderLocalValidationResult.LocalPathIsAlreadyMapped:
				case MappedFolderLocalValidationResult.MappedFolderIsAlreadyBeingSynchronized:
				case MappedFolderLocalValidationResult.ServerPathIsAlreadyMapped:
					return LocalOrServerPathAlreadyMappedMessage;
				case MappedFolderLocalValidationResult.LocalPathUnsupported:
				case MappedFolderLocalValidationResult.LocalPathIsNotSupported:
					return string.Format(LocalPathUnsupportedMessageFormat, Sync.Desktop.Resources.CommonResources.SyncFolderName);
				case MappedFolderLocalValidationResult.LocalPathIsReparsePoint:
				case MappedFolderLocalValidationResult.ReparsePointIsNotSupported:
					return LocalPathIsReparsePointMessage;
				default:
					// The message has no placeholders, so Format returns it unchanged.
					return string.Format(DestinationUnavailableMessage);
			}
		}
	}
}
