using Sync.Common.Entities.Contacts;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// The configuration provider allows access to the latest current configuration,
    /// along with any derived properties.
    /// </summary>
    public interface IConfigurationProvider
    {
        IConfiguration CurrentConfiguration { get; }
        string ApplicationDataFolderPath { get; }
        string AppDataUserDataFolderPath { get; }
        string SyncFolderPath { get; }
        ContactType? CurrentUserType { get; }
        bool HasCredentials { get; }
        bool IsBeingRemapped { get; }
    }

}
