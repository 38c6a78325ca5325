/*
 * Handles unhandled exceptions, and creates or sends diagnostic reports asynchronously. Each
 * report request is tagged with its originator and can be cancelled through a token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sync.Desktop.Core.Common.Diagnostics
{
    public interface IHealthReportingService
    {
        void TryProcessUnhandledException(Exception e);

        Task SendDiagnosticReportAsync(DiagnosticReportRequestOriginator originator, CancellationToken cancellationToken);

        Task CreateDiagnosticReportAsync(DiagnosticReportRequestOriginator originator,
            CancellationToken cancellationToken);
    }
}
