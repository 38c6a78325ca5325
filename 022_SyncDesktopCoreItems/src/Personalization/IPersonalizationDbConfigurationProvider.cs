/*
 * Exposes the personalization database configuration through one read-only property.
 */
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Items.Personalization
{
    public interface IPersonalizationDbConfigurationProvider
    {
        PersonalizationDbConfiguration Configuration { get; }
    }
}
