/*
 * Contract for uploading a named diagnostic report read from a stream, with cancellation.
 */
using System.IO;
using System.Threading;

namespace Sync.Server.WebServices.StorageService.Client.DiagnosticService
{
    public interface IDiagnosticServiceClient
    {
        void UploadDiagnosticReport(string name, Stream stream, CancellationToken cancellationToken);
    }
}
