namespace Sync.Desktop.Updater.Application.Core
{
    /// <summary>
    /// Responsible for creating and mantaining the Updater configuration
    /// </summary>
    public interface IUpdaterConfigurationManager
    {
        UpdaterConfiguraton Configuration { get; }
    }
}
