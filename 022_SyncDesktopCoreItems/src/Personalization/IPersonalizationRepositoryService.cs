using Sync.Desktop.Core.Common.Services;

namespace Sync.Desktop.Core.Items.Personalization
{
    /// <summary>The personalization database as an application service (opened on start, closed on stop).</summary>
    public interface IPersonalizationRepositoryService : IService
    {
    }
}
