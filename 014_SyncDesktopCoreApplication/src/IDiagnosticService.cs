/*
 * Takes an array of diagnostic state providers through Initialize. It creates a report file tagged
 * with a marker string and accepts a cancellation token.
 */
using System.Threading;
using Sync.Desktop.Core.Diagnostics;

namespace Sync.Desktop.Core.Application
{
    public interface IDiagnosticService
    {
        void Initialize(IDiagnosticStateProvider[] providers);

        DiagnosticReportFileInfo CreateReportFile(string markerTag, CancellationToken cancellationToken);
    }
}
