/*
 * Declares a single call that supplies a DefaultConfiguration instance.
 */
namespace Sync.Desktop.Core.Configuration.Impl
{
    public interface IDefaultConfigurationProvider
    {
        DefaultConfiguration GetConfiguration();
    }
}
