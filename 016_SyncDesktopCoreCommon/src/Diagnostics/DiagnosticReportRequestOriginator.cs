namespace Sync.Desktop.Core.Common.Diagnostics
{
    public enum DiagnosticReportRequestOriginator
    {
        Server = 0,
        User = 1,
        Application = 2
    }
}
