/*
 * Turns the outcome of a sync-folder move into dialog content. It builds error text for a
 * validation result, progress or completion text for a remap state, a short time-left label, and
 * the buttons to enable, show and focus. Every member is static and no state changes, so calls can
 * come in any order. Text comes from format patterns filled with the application or sync folder
 * display name, a drive path, or a location shortened by GetDisplaySyncLocation, which both
 * message methods share. The enabled and shown button methods give the same answer for every
 * validation result.
 */
using System.Linq;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.MappingsValidation;
using System;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Common.UI
{
	/// <summary>
	/// The class is not marked static, but it holds only static members, so it is used without an
	/// instance.
	/// </summary>
	public class ChangeLocationDisplayHelper
	{
		/// <summary>
		/// Longest path, in characters, that GetDisplaySyncLocation returns without shortening; it
		/// also sets the budget for the ancestor kept in a shortened path.
		/// </summary>
		private const int MaxDisplayPathLength = 40;

		/// <summary>
		/// The outer Format fills {0} with line breaks and turns each {{0}} into a literal {0}, so
		/// the result is itself a pattern; GetMessageByRemapState fills both of those slots with
		/// the application display name.
		/// </summary>
		public static readonly string ChangeLocationCompletedMessagePattern = string.Format(
			@"{{0}} sync folder location has been changed successfully.{0}{{0}} will now be automatically restarted{0}to complete the process",
			Environment.NewLine);
		public static readonly string ErrorDialogTitle = "Cannot Perform Change Location";
		/// <summary>
		/// Filled with the application display name when a remap ends as InternalError or
		/// Cancelled.
		/// </summary>
		private static readonly string ChangeLocationFailedMessagePattern = "{0} sync folder location has not been changed.";
		/// <summary>
		/// Filled with the shortened location for every remap state that is neither a failure nor a
		/// completion.
		/// </summary>
		public static readonly string CommonMoveMessagePattern = "Moving files to '{0}'";
		/// <summary>
		/// Uses the same two-stage formatting: line breaks go in now, and the remaining {0} later
		/// takes the drive path from the DriveInfo.
		/// </summary>
		public static readonly string NotEnoughSpaceMessagePattern = string.Format(
			@"There is not enough space in the folder of destination.{0}Please increase space on drive {{0}} and try again.", Environment.NewLine);

		/// <summary>
		/// Filled with the location shortened by GetDisplaySyncLocation, not the raw path.
		/// </summary>
		private static readonly string DestinationUnavailableMessagePattern =
			@"We cannot change the location of the sync folder " + Environment.NewLine +
			@"to {0} because this destination is not available." + Environment.NewLine +
			@"Please choose another folder and try again.";

		private static readonly string NotFixedDriveMessage = string.Format(
			@"Folder of destination cannot be located on a remote or shared disk.{0}Please choose another folder and try again",
			Environment.NewLine);

		private static readonly string DestinationIsSubfolderMessagePattern =
			"{0} cannot be moved inside another folder which is being backed up on this computer (e.g Documents, Desktop, etc).  Please choose another folder and try again.";

		/// <summary>
		/// After the line break goes in, one {0} slot is left, and callers fill it with the sync
		/// folder name.
		/// </summary>
		private static readonly string FolderIsNotEmptyPattern = string.Format(
			@"Folder of destination already contains '{{0}}' directory.{0}Please choose another folder and try again.", Environment.NewLine);

		/// <summary>
		/// No slot is left after formatting, so this text is returned as is.
		/// </summary>
		private static readonly string DestinationPathIsTooLong = string.Format(
			@"Destination folder path is too long.{0}Please choose a path less than 260 characters in length.",
			Environment.NewLine);

		private static readonly string SubfolderOrAncestorOfProhibitedFolderMessage =
			"This folder cannot be moved inside another folder which is being backed up on this computer (e.g Documents, Desktop, etc)";

		private static readonly string ConflictMappingDetected =
			"Another mapping exists for local or server path.";

		private static readonly string UnsupportedLocalPathFormat =
					"{0} cannot be moved to this folder as it has a space at the end of its name.  Either remove the space and try again, or select another path";

		private static readonly string LocalPathIsReparsePointFormat =
			"{0} cannot be moved to this folder as it is a reparse point. Please, select another location";

		/// <summary>
		/// Picks the error text for a validation result, with related results sharing one message.
		/// driveInfo is read only for the three insufficient-space results, and syncLocationPath
		/// only for the unavailable cases and the default. Any result not listed, including enum
		/// values added later, gets the destination-unavailable text.
		/// </summary>
		public static string GetErrorMessageByRemapValidationResult(
			MappedFolderLocalValidationResult syncFolderValidationResult,
			string syncLocationPath, DriveInfo driveInfo)
		{
			switch (syncFolderValidationResult)
			{

				case MappedFolderLocalValidationResult.DestinationOnNonFixedDrive:
				case MappedFolderLocalValidationResult.NetworkDriveIsNotSupported:
				case MappedFolderLocalValidationResult.NetworkSharesOrSubstDrivesIsNotSupported:
					return NotFixedDriveMessage;
				case MappedFolderLocalValidationResult.TargetDirectoryExists:
				case MappedFolderLocalValidationResult.TargetFolderIsNotEmpty:
					return string.Format(FolderIsNotEmptyPattern, CommonResources.SyncFolderName);
				case MappedFolderLocalValidationResult.LocalPathIsSubfolder:
				case MappedFolderLocalValidationResult.LocalFolderIsAlreadyBeingSynchronized:
					return string.Format(DestinationIsSubfolderMessagePattern, CommonResources.SyncFolderName);
				case MappedFolderLocalValidationResult.LocalPathDoesNotExist:
				case MappedFolderLocalValidationResult.AccessDenied:
					return string.Format(DestinationUnavailableMessagePattern, GetDisplaySyncLocation(syncLocationPath));
				case MappedFolderLocalValidationResult.NotEnoughSpaceOnDestination:
				case MappedFolderLocalValidationResult.NotEnoughSpaceOnTargetDrive:
				case MappedFolderLocalValidationResult.InsufficientSpace:
					// For example, a drive whose Path is D:\ gives "Please increase space on drive
					// D:\ and try again."
					return string.Format(NotEnoughSpaceMessagePattern, driveInfo.Path);
				case MappedFolderLocalValidationResult.DestinationPathTooLong:
				case MappedFolderLocalValidationResult.MaximumFilePathLimitWouldBeExceeded:
					return DestinationPathIsTooLong;
				case MappedFolderLocalValidationResult.MappedFolderIsProhibited:
					return SubfolderOrAncestorOfProhibitedFolderMessage;
				case MappedFolderLocalValidationResult.LocalPathIsAlreadyMapped:
				case MappedFolderLocalValidationResult.MappedFolderIsAlreadyBeingSynchronized:
				case MappedFolderLocalValidationResult.ServerPathIsAlreadyMapped:
					return ConflictMappingDetected;
				case MappedFolderLocalValidationResult.LocalPathUnsupported:
				case MappedFolderLocalValidationResult.LocalPathIsNotSupported:
					{
						return string.Format(UnsupportedLocalPathFormat, CommonResources.SyncFolderName);
					}
				case MappedFolderLocalValidationResult.LocalPathIsReparsePoint:
				case MappedFolderLocalValidationResult.ReparsePointIsNotSupported:
					{
						return string.Format(LocalPathIsReparsePointFormat, CommonResources.SyncFolderName);
					}
				default:
					return string.Format(DestinationUnavailableMessagePattern, GetDisplaySyncLocation(syncLocationPath));
			}
		}

		/// <summary>
		/// Shortens a long path to a fitting ancestor plus its last element, joined by a separator,
		/// three dots and another separator. The ancestor budget is 40 minus the sync folder name
		/// length minus 4. With a 10-character name the budget is 26, so for a 60-character path
		/// the loop climbs parents until one is 26 characters or shorter, giving a result like
		/// C:\Data\...\last.
		/// </summary>
		public static string GetDisplaySyncLocation(string syncLocationPath)
		{
			var localSyncLocationPath = LocalPath.Create(syncLocationPath);
			int maxLength = MaxDisplayPathLength - CommonResources.SyncFolderName.Length - 4;
			// The length check uses the LocalPath, but the original string is what gets returned,
			// so a short path comes back exactly as passed in.
			if (localSyncLocationPath.Length <= MaxDisplayPathLength) return syncLocationPath;

			// The walk starts one level up because the last element is added back separately in
			// the result.
			LocalPath placePath = localSyncLocationPath.Parent;
			while (placePath.Length > maxLength)
			{
				placePath = placePath.Parent;
			}
			// Uses the platform separator, so on Windows the middle reads \...\ between the
			// ancestor and the last element.
			return string.Format("{0}{2}...{2}{1}", placePath, localSyncLocationPath.Last(), System.IO.Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Maps a remap state to status text. InternalError and Cancelled give the failure text,
		/// Completed and LogoffRequested give the restart notice, and every other state, named or
		/// not, gives the moving-files text with the shortened location.
		/// </summary>
		public static string GetMessageByRemapState(RemapState remapState, string syncLocationPath)
		{
			switch (remapState)
			{
				case RemapState.InternalError:
				case RemapState.Cancelled:
					return string.Format(ChangeLocationFailedMessagePattern, CommonResources.ApplicationDisplayName);
				case RemapState.Completed:
				case RemapState.LogoffRequested:
					return string.Format(ChangeLocationCompletedMessagePattern, CommonResources.ApplicationDisplayName);
				case RemapState.MovingFilesToCurrentSyncLocation:
				case RemapState.MovingFilesToNewSyncLocation:
				default:
					return string.Format(CommonMoveMessagePattern, GetDisplaySyncLocation(syncLocationPath));
			}
		}

		/// <summary>
		/// Formats seconds as one coarse unit, truncating rather than rounding. Up to 60 seconds
		/// stays in seconds, so 60 gives "60 sec". 3659 gives 60 whole minutes and "60 min"; 3720
		/// gives 62 minutes, then 1 hour and "1 hour"; 7300 gives 121 minutes and "2 hours". Zero
		/// and negative values take the seconds branch.
		/// </summary>
		public static string GetTimeLeft(int timeLeftInSecs)
		{
			if (timeLeftInSecs <= 60)
			{
				return string.Format("{0} sec", timeLeftInSecs);
			}

			int minutesLeft = timeLeftInSecs / 60;
			if (minutesLeft <= 60)
			{
				return string.Format("{0} min", minutesLeft);
			}

			int hoursLeft = minutesLeft / 60;
			return string.Format("{0} hour{1}", hoursLeft, hoursLeft == 1 ? string.Empty : "s");
		}

		/// <summary>
		/// Buttons to enable for a validation result: Cancel and Try Again for the three space
		/// results, whose message asks the user to free space and retry; Close for the listed
		/// failures; and Ok for anything else, including the reparse-point results.
		/// </summary>
		public static ButtonTypes GetEnabledButtonsByRemapValidationResult(MappedFolderLocalValidationResult
			syncFolderValidationResult)
		{
			switch (syncFolderValidationResult)
			{
				case MappedFolderLocalValidationResult.NotEnoughSpaceOnDestination:
				case MappedFolderLocalValidationResult.NotEnoughSpaceOnTargetDrive:
				case MappedFolderLocalValidationResult.InsufficientSpace:
					// The values are combined with a bitwise OR, so the result holds both buttons
					// as flags in one value.
					return ButtonTypes.Cancel | ButtonTypes.TryAgain;
				case MappedFolderLocalValidationResult.DestinationOnNonFixedDrive:
				case MappedFolderLocalValidationResult.NetworkDriveIsNotSupported:
				case MappedFolderLocalValidationResult.TargetDirectoryExists:
				case MappedFolderLocalValidationResult.TargetFolderIsNotEmpty:
				case MappedFolderLocalValidationResult.LocalPathDoesNotExist:
				case MappedFolderLocalValidationResult.AccessDenied:
				case MappedFolderLocalValidationResult.LocalPathIsSubfolder:
				case MappedFolderLocalValidationResult.LocalFolderIsAlreadyBeingSynchronized:
				case MappedFolderLocalValidationResult.DestinationPathTooLong:
				case MappedFolderLocalValidationResult.MaximumFilePathLimitWouldBeExceeded:
				case MappedFolderLocalValidationResult.NetworkSharesOrSubstDrivesIsNotSupported:
				case MappedFolderLocalValidationResult.MappedFolderIsProhibited:
				case MappedFolderLocalValidationResult.LocalPathIsAlreadyMapped:
				case MappedFolderLocalValidationResult.MappedFolderIsAlreadyBeingSynchronized:
				case MappedFolderLocalValidationResult.ServerPathIsAlreadyMapped:
				case MappedFolderLocalValidationResult.LocalPathUnsupported:
				case MappedFolderLocalValidationResult.LocalPathIsNotSupported:
					return ButtonTypes.Close;
				default:
					return ButtonTypes.Ok;
			}
		}

		/// <summary>
		/// Default button: TryAgain for the three space results and None for every other result,
		/// whether it is listed or falls to default.
		/// </summary>
		public static ButtonTypes GetDefaultButtonsByRemapValidationResult(MappedFolderLocalValidationResult syncFolderValidationResult)
		{
			switch (syncFolderValidationResult)
			{
				case MappedFolderLocalValidationResult.NotEnoughSpaceOnDestination:
				case MappedFolderLocalValidationResult.NotEnoughSpaceOnTargetDrive:
				case MappedFolderLocalValidationResult.InsufficientSpace:
					return ButtonTypes.TryAgain;
				case MappedFolderLocalValidationResult.DestinationOnNonFixedDrive:
				case MappedFolderLocalValidationResult.NetworkDriveIsNotSupported:
				case MappedFolderLocalValidationResult.TargetDirectoryExists:
				case MappedFolderLocalValidationResult.TargetFolderIsNotEmpty:
				case MappedFolderLocalValidationResult.LocalPathDoesNotExist:
				case MappedFolderLocalValidationResult.AccessDenied:
				case MappedFolderLocalValidationResult.LocalPathIsSubfolder:
				case MappedFolderLocalValidationResult.LocalFolderIsAlreadyBeingSynchronized:
				case MappedFolderLocalValidationResult.DestinationPathTooLong:
				case MappedFolderLocalValidationResult.MaximumFilePathLimitWouldBeExceeded:
				case MappedFolderLocalValidationResult.NetworkSharesOrSubstDrivesIsNotSupported:
				case MappedFolderLocalValidationResult.MappedFolderIsProhibited:
				case MappedFolderLocalValidationResult.LocalPathIsAlreadyMapped:
				case MappedFolderLocalValidationResult.MappedFolderIsAlreadyBeingSynchronized:
				case MappedFolderLocalValidationResult.ServerPathIsAlreadyMapped:
				case MappedFolderLocalValidationResult.LocalPathUnsupported:
				case MappedFolderLocalValidationResult.LocalPathIsNotSupported:
					return ButtonTypes.None;
				default:
					return ButtonTypes.None;
			}
		}

		/// <summary>
		/// Returns the same sets as GetEnabledButtonsByRemapValidationResult for every result, so
		/// every shown button is also enabled; a change to one mapping needs the same change in the
		/// other to keep them matched.
		/// </summary>
		public static ButtonTypes GetShownButtonsByRemapValidationResult(MappedFolderLocalValidationResult syncFolderValidationResult)
		{
			switch (syncFolderValidationResult)
			{
				case MappedFolderLocalValidationResult.NotEnoughSpaceOnDestination:
				case MappedFolderLocalValidationResult.NotEnoughSpaceOnTargetDrive:
				case MappedFolderLocalValidationResult.InsufficientSpace:
					return ButtonTypes.Cancel | ButtonTypes.TryAgain;
				case MappedFolderLocalValidationResult.DestinationOnNonFixedDrive:
				case MappedFolderLocalValidationResult.NetworkDriveIsNotSupported:
				case MappedFolderLocalValidationResult.TargetDirectoryExists:
				case MappedFolderLocalValidationResult.TargetFolderIsNotEmpty:
				case MappedFolderLocalValidationResult.LocalPathDoesNotExist:
				case MappedFolderLocalValidationResult.AccessDenied:
				case MappedFolderLocalValidationResult.LocalPathIsSubfolder:
				case MappedFolderLocalValidationResult.LocalFolderIsAlreadyBeingSynchronized:
				case MappedFolderLocalValidationResult.DestinationPathTooLong:
				case MappedFolderLocalValidationResult.MaximumFilePathLimitWouldBeExceeded:
				case MappedFolderLocalValidationResult.NetworkSharesOrSubstDrivesIsNotSupported:
				case MappedFolderLocalValidationResult.MappedFolderIsProhibited:
				case MappedFolderLocalValidationResult.LocalPathIsAlreadyMapped:
				case MappedFolderLocalValidationResult.MappedFolderIsAlreadyBeingSynchronized:
				case MappedFolderLocalValidationResult.ServerPathIsAlreadyMapped:
				case MappedFolderLocalValidationResult.LocalPathUnsupported:
				case MappedFolderLocalValidationResult.LocalPathIsNotSupported:
					return ButtonTypes.Close;
				default:
					return ButtonTypes.Ok;
			}
		}
	}
}
