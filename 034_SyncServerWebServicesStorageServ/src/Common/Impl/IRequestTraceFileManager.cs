/*
 * Creates request trace files and removes old ones; a separate provider returns the configured
 * trace path.
 */
using System.IO;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public interface IRequestTraceFileManager
    {
        void DeleteObsoleteTraceFiles();

        Stream CreateTraceFile(string fileName, out string filePath);
    }

    public interface IRequestTraceFileManagerSettingsProvider
    {
        string GetRequestTracePath();
    }
}
