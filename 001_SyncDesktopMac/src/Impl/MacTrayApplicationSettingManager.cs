namespace Sync.Desktop.Mac.Impl
{
    using System;
    using System.IO;
    using global::Sync.Desktop.Core.Application;
    using global::Sync.Desktop.Core.Application.Impl;
    using global::Sync.Desktop.Core.Common.Interprocess;
    using global::Sync.Common.Utils.Extensions;
    using global::Sync.Desktop.Core.Common;
    using global::Sync.Desktop.Resources;

    public class MacTrayApplicationSettingManager : ApplicationSettingsManager
    {
        /// <summary>
        /// Holds the name of the application's root folder.
        /// </summary>
        private static readonly string ApplicationFolderName = CommonResources.ApplicationName;

        /// <summary>
        /// Holds name of Client submitting diagnostic
        /// </summary>
        private const string ClientType = "Sync-MacApp";

        /// <summary>
        /// Holds feedback source submitting diagnostic
        /// </summary>
        private const string FeedbackSource = "MacOSXApp";

        /// <summary>
        /// Holds the Documents folder name
        /// </summary>
        private const string DocumentsFolderName = "Documents";

        /// <summary>
        /// Holds the Downloads folder name
        /// </summary>
        private const string DownloadsFolderName = "Downloads";

        /// <summary>
        /// Gets the default value for the application folder path, based on the application folder name.
        /// </summary>
        /// <returns>The default value for the application folder path</returns>
        protected override string GetDefaultApplicationFolderPath()
        {
            string userProfilePath = this.GetUserProfileFolderPath();

            return Path.Combine(userProfilePath, "Library/Application Support", ApplicationFolderName);
        }

        /// <summary>
        /// Gets the default value for the IsEnabled property of the http server.
        /// </summary>
        /// <returns>The default value for the http server's IsEnabled property</returns>
        protected override bool GetDefaultEnableHttpServer()
        {
            return false;
        }

        /// <summary>
        /// Gets the desktop folder of the current user.
        /// </summary>
        /// <returns>The desktop folder's path</returns>
        protected override string GetDefaultDesktopFolderPath()
        {
            return this.TryGetDirectoryPath(Foundation.NSSearchPathDirectory.DesktopDirectory) ?? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        }

        /// <summary>
        /// Gets the My Documents folder of the current user.
        /// </summary>
        /// <returns>The My Documents folder's path</returns>
        protected override string GetDefaultDocumentsFolderPath()
        {
            return this.TryGetDirectoryPath(Foundation.NSSearchPathDirectory.DocumentDirectory) ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DocumentsFolderName);
        }

        /// <summary>
        /// Gets the default downloads folder of the current user.
        /// </summary>
        /// <returns>The default downloads folder's path</returns>
        protected override string GetDefaultDownloadsFolderPath()
        {
            return this.TryGetDirectoryPath(Foundation.NSSearchPathDirectory.DownloadsDirectory) ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DownloadsFolderName);
        }

        /// <summary>
        /// Gets the music folder of the current user.
        /// </summary>
        /// <returns>The music folder's path</returns>
        protected override string GetDefaultMusicFolderPath()
        {
            return this.TryGetDirectoryPath(Foundation.NSSearchPathDirectory.MusicDirectory) ?? Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
        }

        /// <summary>
        /// Gets the pictures folder of the current user.
        /// </summary>
        /// <returns>The pictures folder's path</returns>
        protected override string GetDefaultPicturesFolderPath()
        {
            return this.TryGetDirectoryPath(Foundation.NSSearchPathDirectory.PicturesDirectory) ?? Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        }

        /// <summary>
        /// Gets the videos folder of the current user.
        /// </summary>
        /// <returns>The videos folder's path</returns>
        protected override string GetDefaultVideosFodlerPath()
        {
            return this.TryGetDirectoryPath(Foundation.NSSearchPathDirectory.MoviesDirectory) ?? Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
        }

        /// <summary>
        /// Gets the default path for the sync folder.
        /// </summary>
        /// <returns>The default path for the sync folder</returns>
        protected override string GetDefaultSyncFolderPath()
        {
            string userProfilePath = this.GetUserProfileFolderPath();

            return Path.Combine(userProfilePath, CommonResources.SyncFolderName);
        }

        protected override string GetDefaultCommonApplicationDataPath()
        {
            return Path.Combine("/Library", "Application Support");
        }

        protected override string GetDefaultClientUpdateInfosStoragePath()
        {
            string applicationDataPath = this.GetDefaultCommonApplicationDataPath();
            return Path.Combine(applicationDataPath, ApplicationFolderName, "Clients");
        }

        /// <summary>
        /// Gets the default value for the client type, based on the client name.
        /// </summary>
        /// <returns>The default value for the client type</returns>
        protected override string GetDefaultClientType()
        {
            return ClientType;
        }

        /// <summary>
        /// Gets the default value for the feedback source, based on the client name.
        /// </summary>
        /// <returns>The default value for the feedback source</returns>
        protected override string GetDefaultFeedbackSource()
        {
            return FeedbackSource;
        }

        /// <summary>
        /// Gets the default value for the kernel object namespace.
        /// </summary>
        /// <returns>The default value for the kernel object namespace</returns>
        protected override KernelObjectNamespace GetDefaultKernelObjectNamespace()
        {
            return global::Sync.Desktop.Core.Common.Interprocess.KernelObjectNamespace.User;
        }

        /// <summary>
        /// Gets a value indicating whether the tcp server should be enabled by default.
        /// </summary>
        /// <returns>A value indicating whether the tcp server should be enabled by default</returns>
        protected override bool EnableTcpServerByDefault()
        {
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the named pipe server should be enabled by default.
        /// </summary>
        /// <returns>A value indicating whether the named pipe server should be enabled by default</returns>
        protected override bool EnableNamedPipeServerByDefault()
        {
            return false;
        }

        private string TryGetDirectoryPath(Foundation.NSSearchPathDirectory directory)
        {
            var urls = Foundation.NSFileManager.DefaultManager.GetUrls(directory, Foundation.NSSearchPathDomain.User);

            if(urls.Length > 0)
            {
                return urls[0].Path;
            }
            return null;
        }

        private string GetUserProfileFolderPath()
        {
            string userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (userProfilePath == string.Empty)
            {
                throw new SyncException("Cannot resolve path to user's profile folder.");
            }

            return userProfilePath;
        }
    }
}
