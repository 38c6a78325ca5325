/*
 * Collects fixed names for the access-check file and folder, the share marker file and the
 * application's data entry inside a mapped folder.
 */
namespace Sync.Desktop.Core.Common.IO
{
    public static class SpecialFileNames
    {
        #region Constants

        public const string AccessCheckFileName = "sync-access-check.tmp";
        public const string AccessCheckFolderName = "sync-access-check";
        public const string ShareMarkerFileName = ".shared";
        /// <summary>
        /// Static readonly rather than const, because the value is built at type initialization
        /// from a resource value with a leading dot.
        /// </summary>
        public static readonly string UserDataInMappedFolder = "." + Sync.Desktop.Resources.CommonResources.ApplicationName;
        #endregion
    }
}
