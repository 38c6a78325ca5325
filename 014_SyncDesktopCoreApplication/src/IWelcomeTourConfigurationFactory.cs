/*
 * Creates a WelcomeTourConfiguration without taking any inputs.
 */
namespace Sync.Desktop.Core.Application
{
    public interface IWelcomeTourConfigurationFactory
    {
        WelcomeTourConfiguration Create();
    }
}
