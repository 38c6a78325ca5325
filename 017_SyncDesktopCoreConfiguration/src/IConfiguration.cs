/*
 * Exposes a completeness flag alongside the client, user and service configuration sections.
 */
namespace Sync.Desktop.Core.Configuration
{
    public interface IConfiguration
    {
        bool IsComplete { get; }
        ClientConfiguration Client { get; }
        UserConfiguration User { get; }
        ServiceConfiguration Service { get; }
    }
}
