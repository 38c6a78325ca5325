/*
 * Declares access to a stored LocalConfiguration, a remap state kept as an integer, and the
 * current and destination sync folder paths, plus dropping the stored configuration.
 */
namespace Sync.Desktop.Core.Configuration.Impl.Local
{
    /// <summary>
    /// This interface allows for interactions with the local configuration file.
    /// </summary>
    public interface ILocalConfigurationRepository
    {
        void Initialize(string dataFolderPath);
        /// <summary>
        /// The default ClientConfiguration is passed in by the caller rather than produced by the
        /// repository.
        /// </summary>
        LocalConfiguration LoadConfiguration(ClientConfiguration defaultClientConfiguration);
        void SaveConfiguration(LocalConfiguration configuration);

        /// <summary>
        /// The remap state is a plain integer whose meaning is left to implementations.
        /// </summary>
        int GetRemapState();
        void SaveRemapState(int state);

        void SaveDestSyncFolder(string destSyncFolder);
        void SaveSyncFolder(string syncFolder);
        string GetDestSyncFolder();
        void ApplyDestFolder();
        string GetSyncFolder();

        void DropLocalConfiguration();
    }
}
