/*
 * Turns a sync issue into two user-facing strings, a description of the problem and a suggested
 * fix, chosen by IssueType. Both switches group the issue types in nearly the same way, and any
 * type they do not list gets "N/A". Policy acceptance failures are passed to two helpers that
 * branch on CouldNotCreateMappingReason. These helpers need the issue to actually be a
 * PolicyAcceptanceFailureInfo. The item manager is used only for the spool-file mapping lookup and
 * the item count.
 */
namespace Sync.Desktop.Core.Application.Impl.SyncIssues
{
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Desktop.Core.Application.Entities;
    using Sync.Desktop.Core.Common.SyncIssues;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Resources;
    using System;
    using System.Linq;

    public class SyncIssueSolutionManager : ISyncIssueSolutionManager
    {
        /// <summary>
        /// Read only by GetWordingForProblem, which uses it for the list of mappings and the
        /// current item count.
        /// </summary>
        private readonly IItemManager itemManager;

        public SyncIssueSolutionManager(IItemManager itemManager)
        {
            // The dependency is checked once, when the manager is built, rather than on the first
            // wording request.
            Guard.NotNull(itemManager, "itemManager");
            this.itemManager = itemManager;
        }

        public string GetWordingForProblem(SyncIssueInfo problem)
        {
            // name is the last segment of the local path if the item has one, otherwise the last
            // segment of the server path. With no affected item, name is empty. For a local path
            // ending in Reports, the folder-clash text reads "Reports(2)".
            string name = (problem.AffectedItem != null) ? (((problem.AffectedItem.LocalPath != null) ? problem.AffectedItem.LocalPath.Last<string>() : problem.AffectedItem.ServerPath.Last<string>())) : string.Empty;

            switch (problem.IssueType)
            {
                case SyncIssueTypes.NameClash:
                case SyncIssueTypes.FolderNameConflict:
                    // The "(2)" is only added to the text here; this method does not rename
                    // anything.
                    return "You have two or more folders with the same name in your file space. New folder(s) were renamed to \"" + name + "(2)\"";

                case SyncIssueTypes.CutPasteNameConflictUnicodeDiffs:
                case SyncIssueTypes.FolderRenamedUnicodeEquivalentNameDuplicate:
                    // Unlike the "(2)" messages, this suffix starts with a space, so Reports
                    // becomes "Reports (Unicode conflict)".
                    return "You have two or more folders with the same name (but different Unicode representation) in your file space. New folder(s) were renamed to \"" + name + " (Unicode conflict)\"";

                case SyncIssueTypes.InvalidShareMarkerDetected:
                    return "Invalid share marker detected. ‘.shared’ file was likely deleted.";

                case SyncIssueTypes.ShareNameConflict:
                case SyncIssueTypes.SharedFolderDownloadedAsCopy:
                    return string.Format("You accepted a share with the same name as an existing folder in your file space. The  new folder was renamed to \"{0}(2)\"", name);

                case SyncIssueTypes.LockedFiles:
                case SyncIssueTypes.LocalErrorFileAccessDenied:
                    // The application's display name comes from shared resources, so the message
                    // follows whatever name the resources define.
                    return CommonResources.ApplicationDisplayName + " cannot download the latest version of this file, because the file is open/locked by some application";

                case SyncIssueTypes.NonSyncedContent:
                case SyncIssueTypes.LocalContentProtected:
                    return "Folder could not be deleted locally as some of its content is not synced to the cloud and could be lost permanently.  The content is likely not synced due to File Type Exclusion policy. If this is a shared folder, the un-synced content could be on your device or any of the collaborators’ devices";

                case SyncIssueTypes.FileSystemPermissions:
                case SyncIssueTypes.ErrorDeletingPhysicalFile:
                    return "Could not delete local item because of file system permissions. File may also be locked by some process.";

                case SyncIssueTypes.SpoolFilesAccess:
                    // The first mapping whose local path is an ancestor of the item's local path
                    // supplies the text before ".{display name}\Spool Files". The item's LocalPath
                    // is converted to Path to make that ancestry call. If no mapping matches,
                    // LINQ's First throws InvalidOperationException.
                    return string.Format("Could not get access to spool file located in  \"{0}.{1}\\Spool Files\" folder", itemManager.GetMappings().First<MappingDto>(x =>
                        x.LocalPath != null && ((Path)problem.AffectedItem.LocalPath).IsDescendant(x.LocalPath)).LocalPath, CommonResources.ApplicationDisplayName);
                case SyncIssueTypes.CouldNotVerifyReadPermissionForSubfolder:
                case SyncIssueTypes.NoReadPermissionsForFolder:
                    return "Could not sync folder because of lack of Full permissions.";

                case SyncIssueTypes.MaxNumberOfItemsHasBeenExceeded:
                case SyncIssueTypes.LargeNumberOfItemsCreated:
                    // ItemsCount is read when the wording is built, so the number shown is the
                    // count at that moment.
                    return string.Format("You have too many items in your file space (# of items: {0}).", itemManager.ItemsCount) +
                        " You are likely experiencing high memory usage on the device.";

                case SyncIssueTypes.PolicyAcceptanceFailed:
                    // The "as" cast gives null for any other issue class, and the helper then
                    // throws ArgumentException.
                    return "Failed to apply Folder Selection policy because of validation errors: " + GetWordingForPolicySyncIssue(problem as PolicyAcceptanceFailureInfo);

                case SyncIssueTypes.OutlookFailedToConnectToExchange:
                    return "Outlook plugin failed to connect to exchange server";

                case SyncIssueTypes.IFileExtensifyDoesNotVoteFile:
                    return CommonResources.ApplicationDisplayName+" cannot download the latest version "+name + ", because the file contains a virus or potentialy unwanted software";
            }

            // This fallback applies to every issue type that the switch above does not list.
            return "N/A";
        }

        /// <summary>
        /// Uses the same type groups as GetWordingForProblem, except that all four name-clash types
        /// share one answer here. Types that are not listed also get "N/A".
        /// </summary>
        public string GetSolutionWordingForProblem(SyncIssueInfo problem)
        {
            switch (problem.IssueType)
            {

                case SyncIssueTypes.NameClash:
                case SyncIssueTypes.FolderNameConflict:
                case SyncIssueTypes.CutPasteNameConflictUnicodeDiffs:
                case SyncIssueTypes.FolderRenamedUnicodeEquivalentNameDuplicate:
                    return "If the folders are private, you can rename the new folder(s) on the desktop.";

                case SyncIssueTypes.InvalidShareMarkerDetected:
                    return "To resolve the issue, you can delete this folder on your computer, and ask the folder owner to re-share it with you";

                case SyncIssueTypes.ShareNameConflict:
                case SyncIssueTypes.SharedFolderDownloadedAsCopy:
                    return "You can rename the new folder(s) on the desktop";

                case SyncIssueTypes.LockedFiles:
                case SyncIssueTypes.LocalErrorFileAccessDenied:
                    return "Close the application which is interacting with the file, and the new version should download successfully!";

                case SyncIssueTypes.NonSyncedContent:
                case SyncIssueTypes.LocalContentProtected:
                    return "Folder cannot be removed locally if it has any unsynced or ignored content. Check folder for unsynced or ignored content and remove it manually.";

                case SyncIssueTypes.FileSystemPermissions:
                case SyncIssueTypes.ErrorDeletingPhysicalFile:
                    return "Close apps that are likely interacting with the file and check if the user has permissions to delete it";

                case SyncIssueTypes.SpoolFilesAccess:
                    // The display name is placed after a dot, so a display name X gives the folder
                    // ".X".
                    return string.Format("Verify that user has ‘write’ permissions to \".{0}\" folder", CommonResources.ApplicationDisplayName);

                case SyncIssueTypes.CouldNotVerifyReadPermissionForSubfolder:
                case SyncIssueTypes.NoReadPermissionsForFolder:
                    return "Remove mapping to folders if it’s a system folder. Otherwise, make sure the SYSTEM user has Full permissions to the folder and all of its subfolders";

                case SyncIssueTypes.MaxNumberOfItemsHasBeenExceeded:
                case SyncIssueTypes.LargeNumberOfItemsCreated:
                    return "Please refer to this KB for desktop client limits. To resolve this, the file count in your file space should be reduced to a number within the range specified in the KB article";

                case SyncIssueTypes.PolicyAcceptanceFailed:
                    // The helper's text starts in lower case, as a sentence fragment rather than a
                    // full sentence.
                    return GetPolicySyncIssueSolutionWording(problem as PolicyAcceptanceFailureInfo);

                case SyncIssueTypes.OutlookFailedToConnectToExchange:
                    return "You should contact your administrator to fix Outlook configuration";

                case SyncIssueTypes.IFileExtensifyDoesNotVoteFile:
                    return "Delete the file in "+CommonResources.ApplicationDisplayName + " WebApp. You also can mark it as trusted if you are sure it's safe.";
          }

            return "N/A";
        }

        /// <summary>
        /// Picks fix text by failure reason: ParentIsLinked, NetworkMappingLocalPath, or a general
        /// fallback for any other reason.
        /// </summary>
        private static string GetPolicySyncIssueSolutionWording(PolicyAcceptanceFailureInfo problem)
        {
            // A null here means the issue was not a PolicyAcceptanceFailureInfo, which is reported
            // as ArgumentException.
            if (problem == null) throw new ArgumentException("Policy acceptance failure info reported in wrong format");

            // With TopLevelFoldersName Desktop, the text ends "change the location of Desktop
            // folder on this device."
            if (problem.Reason == CouldNotCreateMappingReason.ParentIsLinked)
                return "for the Admin to change the Folder Selection policy or to change the " +
                       string.Format("location of {0} ", problem.TopLevelFoldersName) + "folder on this device.";

            if (problem.Reason == CouldNotCreateMappingReason.NetworkMappingLocalPath)
                return "for the Admin to change the Folder policy or remove the network mapping for the folder";

            // Every reason other than the two above gets this general advice.
            return "to contact your IT admin to resolve the issue";
        }

        /// <summary>
        /// Builds the problem detail that GetWordingForProblem appends after its fixed prefix. The
        /// text is chosen by the same reasons as the solution helper.
        /// </summary>
        private static string GetWordingForPolicySyncIssue(PolicyAcceptanceFailureInfo problem)
        {
            if (problem == null) throw new ArgumentException("Policy acceptance failure info reported in wrong format");

            // With TopLevelFoldersName Desktop, the text begins "Desktop folder is located under a
            // folder..." and ends with the affected local path string.
            if (problem.Reason == CouldNotCreateMappingReason.ParentIsLinked)
                return string.Format("{0} ", problem.TopLevelFoldersName) +
                       "folder is located under a folder which is already being synced. As a result, Folder Selection policy cannot be applied. This issue is detected for " +
                       problem.LocalPathString;

            if (problem.Reason == CouldNotCreateMappingReason.NetworkMappingLocalPath)
                return string.Format("{0} ", problem.TopLevelFoldersName) + "folder is mapped to a network drive as " +
                       problem.LocalPathString;

            // Formatting the Reason enum through {0} prints its member name, followed by the local
            // path string.
            return string.Format("{0} while validation mapping creation for {1}", problem.Reason, problem.LocalPathString);
        }
    }
}
