/*
 * Names the subfolder that holds spool files under a mapping's application data folder.
 */
namespace Sync.Desktop.Core.Engine.Impl
{
    public static class MappingApplicationDataFolders
    {
        public static readonly string SpoolFiles = "Spool Files";
    }
}
