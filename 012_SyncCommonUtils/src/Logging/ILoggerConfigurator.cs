namespace Sync.Common.Utils.Logging
{
    /// <summary>
    /// Configures logging when the application starts.
    /// </summary>
    public interface ILoggerConfigurator
    {
        void Configure();
    }
}
