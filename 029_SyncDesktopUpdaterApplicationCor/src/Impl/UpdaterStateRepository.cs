/*
 * Keeps the updater state as XML in an UpdaterState.xml file inside the updates folder reported by
 * the application info provider. GetState returns a fresh UpdaterState when the file is missing or
 * cannot be opened or deserialized. SaveState creates the folder if needed and rewrites the whole
 * file on every call, so callers read, change and save the complete state.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Updater.Common;

namespace Sync.Desktop.Updater.Application.Core.Impl
{
    public class UpdaterStateRepository : IUpdaterStateRepository
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IApplicationInfoProvider applicationInfoProvider;

        public UpdaterStateRepository(IApplicationInfoProvider applicationInfoProvider)
        {
            Guard.NotNull(applicationInfoProvider, "applicationInfoProvider");
            this.applicationInfoProvider = applicationInfoProvider;
        }

        public UpdaterState GetState()
        {
            var updaterFile = this.GetUpdaterStateFilePath();

            // When there is no file yet, for example before the first save, a default state is
            // returned rather than an error.
            if (!File.Exists(updaterFile))
            {
                return new UpdaterState();
            }

            try
            {
                var deserializer = new XmlSerializer(typeof(UpdaterState));
                // DTD processing is prohibited and no resolver is set, so reading the file does
                // not pull in external entities.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var fileStream = new FileStream(updaterFile, FileMode.Open, FileAccess.Read))
                using (var xmlReader = XmlReader.Create(fileStream, readerSettings))
                {
                    return (UpdaterState)deserializer.Deserialize(xmlReader);
                }
            }
            catch (Exception ex)
            {
                // Any load failure, such as corrupt XML or a locked file, is logged and replaced
                // by a default state, so callers continue as if nothing had been stored.
                Logger.Error(ex, "Failed to load updater state");
                return new UpdaterState();
            }
        }

        public void SaveState(UpdaterState updaterState)
        {
            Guard.NotNull(updaterState, "updaterState");
            var serializer = new XmlSerializer(typeof(UpdaterState));
            var updaterStateFile = GetUpdaterStateFilePath();
            
            var updaterStateFileDirPath = Path.GetDirectoryName(updaterStateFile);
            if (!Directory.Exists(updaterStateFileDirPath))
            {
                Directory.CreateDirectory(updaterStateFileDirPath);
            }

            // FileMode.Create truncates an existing file, so the new XML fully replaces the old
            // content.
            using (var fileStream = new FileStream(updaterStateFile, FileMode.Create, FileAccess.ReadWrite))
            {
                serializer.Serialize(fileStream, updaterState);
            }
        }

        private string GetUpdaterStateFilePath()
        {
            return Path.Combine(this.applicationInfoProvider.GetUpdatesFolderPath(), @"UpdaterState.xml");
        }
    }
}
