/*
 * Asynchronous login against a pod configuration key. It takes credentials, a setup-in-progress
 * flag and unified-login URLs, and yields an ApplicationLoginResult. The cancellation token is
 * optional and defaults to none.
 */
using System.Threading;
using System.Threading.Tasks;
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Application
{
    public interface IApplicationLoginService
    {
        Task<ApplicationLoginResult> LoginAsync(
            PodConfigurationKey podConfigurationKey,
            Credentials credentials,
            bool isSetupInProgress,
            UnifiedLoginExternalUrls unifiedLoginExternalUrls,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
