/*
 * Identifies who asked for a diagnostic report. Only three distinct values exist; every other name
 * is an alias of User or Application, so TrayIcon compares equal to User.
 */
namespace Sync.Desktop.Core.Common.Diagnostics
{
    public enum DiagnosticReportRequestOriginator
    {
        Server = 0,
        User = 1,
        Application = 2,
        Client = User,
        TrayIcon = User,
        ClientAppCrash = Application,
        ClientUserRequest = User,
        ApplicationStart = Application,
        IconKeyPressed = User
    }
}
