/*
 * Restart modes numbered 0 to 3; RestartFromUnhandledException is an alias with EnableDiagnostic's
 * value 3, so a switch or ToString cannot tell the two apart.
 */
namespace Sync.Desktop.Core.Application
{
    public enum ApplicationRestartMode
    {
        Normal,
        ResetClient,
        WipeData,
        EnableDiagnostic,
        RestartFromUnhandledException = EnableDiagnostic,
    }
}
