using System.IO;
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// Keeps the request trace files in the folder that the settings name; a request's traces are appended to
    /// one file named after it.
    /// </summary>
    public class LargeRequestTraceFileManager : IRequestTraceFileManager
    {
        private readonly IRequestTraceFileManagerSettingsProvider settingsProvider;

        public LargeRequestTraceFileManager(IRequestTraceFileManagerSettingsProvider settingsProvider)
        {
            Guard.NotNull(settingsProvider, "settingsProvider");

            this.settingsProvider = settingsProvider;
        }

        /// <summary>
        /// Deletes the trace files that earlier requests left.
        /// </summary>
        public void DeleteObsoleteTraceFiles()
        {
            string folder = settingsProvider.GetRequestTracePath();
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.trace"))
                {
                    File.Delete(file);
                }
            }
        }

        public Stream CreateTraceFile(string fileName, out string filePath)
        {
            Guard.NotNullOrEmpty(fileName, "fileName");

            string folder = settingsProvider.GetRequestTracePath();
            Directory.CreateDirectory(folder);
            filePath = Path.Combine(folder, fileName + ".trace");

            return new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Read);
        }
    }
}
