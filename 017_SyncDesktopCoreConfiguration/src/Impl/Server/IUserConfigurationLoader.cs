namespace Sync.Desktop.Core.Configuration.Impl.Server
{
    /// <summary>
    /// This interface allows the loading of the user configuration.
    /// </summary>
    public interface IUserConfigurationLoader
    {
        UserConfiguration LoadUserConfiguration(TokenCredentials tokenCredentials, UnifiedLoginExternalUrls unifiedLoginExternalUrls);
    }

}
