/*
 * Chooses whether a diagnostic report is created interactively or silently.
 */
namespace Sync.Desktop.Core.Common.Diagnostics
{
    public enum DiagnosticReportCreationMode
    {
        Interactive,
        Silent
    }
}
