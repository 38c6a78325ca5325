/*
 * Answers yes or no for a sync folder path checked at startup.
 */
namespace Sync.Desktop.Core.Common.MappingsValidation
{
    public interface ISyncFolderPathStartupValidator
    {
        bool IsValid(string localPath);
    }
}
