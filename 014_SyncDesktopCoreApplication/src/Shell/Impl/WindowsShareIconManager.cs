/*
 * Marks shared folders with an icon by writing a hidden desktop.ini that points to a view-only or
 * modify icon next to the executable, and reads that file back to tell which icon a folder has.
 * Once started, the service schedules a recurring task that asks the item manager for shared
 * folders. The task sets or clears icons wherever sharing or permission level changed since its
 * previous run. At most every five minutes it also scans each prepared mapping on disk and strips
 * icons from folders that are no longer shared. Runs do nothing while the item manager's change
 * sequence number is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities.Shell;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Queries;
using FileInfo = Sync.Desktop.Core.Common.IO.FileInfo;
using Path = System.IO.Path;

namespace Sync.Desktop.Core.Application.Shell.Impl
{
    public class WindowsShareIconManager : Service, IShareIconManager
    {
        private const string DesktopIniFileName = "desktop.ini";
        /// <summary>
        /// Passed as both TimeSpan arguments of AddTask in DoStart; runs are cheap when the item
        /// manager has not changed.
        /// </summary>
        private static readonly TimeSpan ItemManagerCheckInterval = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Minimum gap between full disk scans for stale icons; a scan also needs a new local
        /// revision.
        /// </summary>
        private static readonly TimeSpan FileSystemCheckInterval = TimeSpan.FromMinutes(5);
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IFileSystem fileSystem;
        private readonly IItemManager itemManager;
        private readonly ITaskScheduler taskScheduler;
        private readonly ITimeService timeService;
        /// <summary>
        /// Absolute paths under Icons beside the running executable. GetIcon recognises an icon
        /// only by exact string equality with these, so a desktop.ini that names a different
        /// install location reads as None.
        /// </summary>
        private readonly string modifyShareIconPath;
        private readonly string viewShareIconPath;
        
        public WindowsShareIconManager(IFileSystem fileSystem, IItemManager itemManager, ITaskScheduler taskScheduler, ITimeService timeService)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(timeService, "timeService");

            this.fileSystem = fileSystem;
            this.itemManager = itemManager;
            this.taskScheduler = taskScheduler;
            this.timeService = timeService;

            string rootDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            this.viewShareIconPath = Path.Combine(rootDir, "Icons\\SharedFolderView.ico");
            this.modifyShareIconPath = Path.Combine(rootDir, "Icons\\SharedFolderModify.ico");
        }

        /// <summary>
        /// Reads desktop.ini line by line and maps the first IconFile= value to a type. A missing
        /// file, no IconFile line, an unknown path or any read error gives None; IO errors are
        /// dropped silently and other errors are logged as warnings.
        /// </summary>
        public ShareIconType GetIcon(LocalPath folderPath)
        {
            Guard.NotNull(folderPath, "folderPath");

            string desktopIniFilePath = Path.Combine((string)folderPath, DesktopIniFileName);

            if (!this.fileSystem.FileExists(desktopIniFilePath))
            {
                return ShareIconType.None;
            }

            try
            {
                using (Stream desktopIniFileStream = this.fileSystem.OpenFile(desktopIniFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader desktopIniFileReader = new StreamReader(desktopIniFileStream, Encoding.UTF8))
                    {
                        string line;
                        while ((line = desktopIniFileReader.ReadLine()) != null)
                        {
                            // The key must begin the line with this exact casing; the section
                            // header and IconIndex lines fall through.
                            if (line.StartsWith("IconFile="))
                            {
                                string iconPath = line.Substring("IconFile=".Length);
                                return this.GetIconType(iconPath);
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception exc)
            {
                Logger.WarnException(exc, "Failed to parse desktop.ini at '{0}'", desktopIniFilePath);
            }

            return ShareIconType.None;
        }

        /// <summary>
        /// Replaces any desktop.ini with one that names the icon, or deletes it for None. A missing
        /// folder makes the call a logged no-op.
        /// </summary>
        public void SetIcon(LocalPath folderPath, ShareIconType iconType)
        {
            Guard.NotNull(folderPath, "folderPath");

            Logger.Debug("Setting icon '{0}' for folder '{1}'", iconType, folderPath);
            
            string desktopIniFilePath = Path.Combine((string)folderPath, DesktopIniFileName);

            if (!this.fileSystem.FolderExists((string)folderPath))
            {
                Logger.Debug("Folder not found");
                return;
            }

            if (this.fileSystem.FileExists(desktopIniFilePath))
            {
                // Clears the Hidden and System attributes left by an earlier call, since a hidden
                // file cannot be overwritten with FileMode.Create.
                this.fileSystem.SetFileAttributes(desktopIniFilePath, FileAttributes.Normal);
            }

            if (iconType == ShareIconType.None)
            {
                if (this.fileSystem.FileExists(desktopIniFilePath))
                {
                    this.fileSystem.DeleteFile(desktopIniFilePath, false);
                }                

                // Drops the ReadOnly flag that marked the folder for shell customisation.
                this.fileSystem.SetFolderAttributes((string)folderPath, FileAttributes.Normal);

                return;
            }

            string[] desktopIniLines = new[]
            {
                "[.ShellClassInfo]",
                string.Format("IconFile={0}", this.GetIconPath(iconType)),
                "IconIndex=0"
            };

            using (Stream desktopIniFileStream = this.fileSystem.OpenFile(desktopIniFilePath, FileMode.Create, FileAccess.Write))
            {
                // Writes UTF-8 without a byte-order mark, so the first line is exactly the section
                // header.
                using (StreamWriter desktopIniFileWriter = new StreamWriter(desktopIniFileStream, new UTF8Encoding(false)))
                {
                    foreach (var line in desktopIniLines)
                    {
                        desktopIniFileWriter.WriteLine(line);
                    }
                }
            }

            // Windows Explorer honours IconFile only when desktop.ini is hidden and system and its
            // folder is read-only or system.
            this.fileSystem.SetFileAttributes(desktopIniFilePath, FileAttributes.Hidden | FileAttributes.System);
            this.fileSystem.SetFolderAttributes((string)folderPath, FileAttributes.ReadOnly);
        }

        protected override void DoStart()
        {
            // One task instance is added, so its tracking fields last across runs; DoStop removes
            // it by the same group id.
            this.taskScheduler.AddTask(new UpdateShareIconsTask(this, this.itemManager), this.DefaultTaskGroupID, ItemManagerCheckInterval, ItemManagerCheckInterval);
        }

        protected override void DoStop()
        {
            this.taskScheduler.StopTasksByGroup(this.DefaultTaskGroupID);
        }

        /// <summary>
        /// ViewOnly maps to View, while Contribute, CoOwner and Owner map to Modify. Any other
        /// level throws, which aborts the rest of that CheckItemManagerForShareChanges pass.
        /// </summary>
        private static ShareIconType GetIconType(Sync.Common.Entities.Permissions.PermissionLevel permissionLevel)
        {
            switch (permissionLevel)
            {
                case Sync.Common.Entities.Permissions.PermissionLevel.ViewOnly:
                    return ShareIconType.View;
                case Sync.Common.Entities.Permissions.PermissionLevel.Contribute:
                case Sync.Common.Entities.Permissions.PermissionLevel.CoOwner:
                case Sync.Common.Entities.Permissions.PermissionLevel.Owner:
                    return ShareIconType.Modify;
                default:
                    throw new ArgumentOutOfRangeException("permissionLevel");
            }
        }

        private ShareIconType GetIconType(string iconPath)
        {
            if (iconPath == this.viewShareIconPath)
            {
                return ShareIconType.View;
            }

            if (iconPath == this.modifyShareIconPath)
            {
                return ShareIconType.Modify;
            }

            return ShareIconType.None;
        }

        private string GetIconPath(ShareIconType iconType)
        {
            switch (iconType)
            {
                case ShareIconType.View:
                    return viewShareIconPath;
                case ShareIconType.Modify:
                    return modifyShareIconPath;
                default:
                    throw new ArgumentOutOfRangeException("iconType");
            }
        }

        private class UpdateShareIconsTask : Sync.Desktop.Core.Common.Tasks.Impl.Task
        {
            private static readonly Logger TaskLogger = LogManager.GetCurrentClassLogger();
            private readonly WindowsShareIconManager iconManager;
            private readonly IItemManager itemManager;

            /// <summary>
            /// Set only after both checks finish, so a run that throws is not skipped on the next
            /// tick.
            /// </summary>
            private long previousItemManagerChangeNumber = -1;
            /// <summary>
            /// Null until the first disk scan. The revision below is also null at first, so the
            /// first run always scans.
            /// </summary>
            private TimeSpan? lastFileSystemCheckTime = null;
            private LocalRevision? lastFileSystemCheckLocalRevision = null;
            private IDictionary<LocalPath, FolderDto> lastRunSharedFolders;

            public UpdateShareIconsTask(WindowsShareIconManager iconManager, IItemManager itemManager)
                : base(TaskLogger)
            {
                this.iconManager = iconManager;
                this.itemManager = itemManager;
                this.lastRunSharedFolders = new Dictionary<LocalPath, FolderDto>();
            }

            protected override void DoWork()
            {
                long currentChangeNumber = this.itemManager.LastChangeSequenceNumber;

                if (currentChangeNumber == this.previousItemManagerChangeNumber)
                {
                    TaskLogger.Trace("Skipping check because ItemManager has not changed");
                    return;
                }

                var sharedFolders = this.GetSharedFolders();

                TimeSpan now = this.iconManager.timeService.GetCurrentTime();
                // Example: after a check at 0:00, runs from 0:20 through 4:40 skip the scan and
                // the run at 5:00 or later tries it. The time is stored even when the revision has
                // not moved, which postpones the next try by another five minutes.
                if (!this.lastFileSystemCheckTime.HasValue || now - this.lastFileSystemCheckTime.Value >= FileSystemCheckInterval)
                {
                    this.lastFileSystemCheckTime = now;
                    LocalRevision localRevision = this.itemManager.GetLocalRevision();
                    if (localRevision != this.lastFileSystemCheckLocalRevision)
                    {
                        // This runs before CheckItemManagerForShareChanges and gets the current
                        // shared folders, so those keep their icons.
                        this.CheckLocalFoldersThatAreNoLongerShared(sharedFolders);
                        this.lastFileSystemCheckLocalRevision = localRevision;
                    }
                }

                this.CheckItemManagerForShareChanges(sharedFolders);

                this.previousItemManagerChangeNumber = currentChangeNumber;
            }

            private void CheckLocalFoldersThatAreNoLongerShared(Dictionary<LocalPath, FolderDto> sharedFolders)
            {
                using (var timeMeasurement = new TimeMeasurement())
                {
                    foreach (var mapping in this.itemManager.GetPreparedMappings())
                    {
                        this.ScanMapping(mapping, sharedFolders);
                    }

                    this.Logger.Debug("Performed full shared folder icon check in {0:N0} ms", timeMeasurement.ElapsedMilliseconds);
                }
            }

            private void ScanMapping(MappingDto mapping, Dictionary<LocalPath, FolderDto> sharedFolders)
            {
                var entries = this.iconManager.fileSystem.GetFolderEntires((string)mapping.LocalPath, DesktopIniFileName, SearchOption.AllDirectories);
                // Takes the parent of every desktop.ini under the mapping, keeps those inside the
                // mapping that are not shared now, and skips the mapping root. For example,
                // root\A\desktop.ini yields root\A, while root\desktop.ini is left alone.
                foreach (var folderPath in entries.OfType<FileInfo>().Select(f => LocalPath.Create(f.Path).Parent).Where(f => f.IsDescendant(mapping.LocalPath)).Except(sharedFolders.Keys).Where(f => f != mapping.LocalPath))
                {
                    // Only desktop.ini files that name this manager's icons are deleted; others
                    // stay untouched.
                    if (this.iconManager.GetIcon(folderPath) != ShareIconType.None)
                    {
                        this.iconManager.SetIcon(folderPath, ShareIconType.None);
                    }
                }
            }

            private void CheckItemManagerForShareChanges(Dictionary<LocalPath, FolderDto> sharedFolders)
            {
                // Folders shared last run but missing now lose their icon, which also covers a
                // shared folder whose local path changed.
                foreach (var oldFolder in this.lastRunSharedFolders.Keys.Except(sharedFolders.Keys))
                {
                    this.iconManager.SetIcon(oldFolder, ShareIconType.None);
                }

                foreach (var folder in sharedFolders)
                {
                    FolderDto lastRunFolder = lastRunSharedFolders.GetValueOrDefault(folder.Key);
                    // New folders and folders whose permission level changed get an icon;
                    // unchanged ones are not rewritten.
                    if (lastRunFolder == null || lastRunFolder.PermissionLevel != folder.Value.PermissionLevel)
                    {
                        this.iconManager.SetIcon(folder.Key, GetIconType(folder.Value.PermissionLevel));
                    }
                }

                // Reached only if every SetIcon above succeeded; otherwise the old snapshot stays,
                // and the same differences are redone next run.
                this.lastRunSharedFolders = sharedFolders;
            }

            private Dictionary<LocalPath, FolderDto> GetSharedFolders()
            {
                // Folders shared by or with the current user, available both on the server and
                // locally, that have a local path.
                IItemQueryWithOptions<IFolder> qry = ItemQueries.Create<IFolder>().Where(f =>
                    (f.IsOwnedAndSharedInternallyByCurrentUser || f.IsSharedWithCurrentUser) &&
                    f.ServerVersion.State == ItemVersionState.Available && f.LocalPath != null &&
                    f.LocalVersion.State == ItemVersionState.Available).BuildWithDefaultOptions();

                // Keyed by local path, so ToDictionary throws if two folders report the same path.
                Dictionary<LocalPath, FolderDto> sharedFolders =
                    this.itemManager.FindItems(qry).OfType<FolderDto>().ToDictionary(f => f.PathMapping.LocalPath);
                return sharedFolders;
            }
        }
    }
}
