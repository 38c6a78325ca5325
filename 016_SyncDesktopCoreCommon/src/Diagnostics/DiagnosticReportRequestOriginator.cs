namespace Sync.Desktop.Core.Common.Diagnostics
{
    public enum DiagnosticReportRequestOriginator
    {
        Server = 0,
        User = 1,
        Application = 2,
        Client = 3,
        TrayIcon = 4,
        ClientAppCrash = 5,
        ClientUserRequest = 6,
        ApplicationStart = 7,
        IconKeyPressed = 8
    }
}
