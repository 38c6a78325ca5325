/*
 * Sends a report of the effective policy as an asynchronous task.
 */
using System.Threading.Tasks;

namespace Sync.Desktop.Core.Policies.Impl
{
    public interface IPolicyReporter
    {
        Task SendEffectivePolicyReport();
    }
}
