/*
 * Tracks a diagnostic report through creation and upload, with members for failure, absence and
 * invalid status.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public enum DiagnosticReportStatus
    {
        NotStarted,
        Creating,
        Uploading,
        Done,
        Failed,
        NotFound,
        CreationStarted,
        UploadStarted,
        Uploaded,
        NotUploadedBecausOfError,
        InvalidStatus
    }
}
