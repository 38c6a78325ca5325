using System;
using NLog;

namespace Sync.Desktop.Core.Application.Impl
{
    /// <summary>
    /// Passes settings that the logging configuration refers to.
    /// </summary>
    public static class LoggerHelper
    {
        /// <summary>
        /// Sets the diagnostic service address that the log targets refer to as ${gdc:item=DiagnosticServiceUrl}.
        /// </summary>
        public static void SetDiagnosticServiceUrl(Uri diagnosticServiceUrl)
        {
            GlobalDiagnosticsContext.Set("DiagnosticServiceUrl", diagnosticServiceUrl != null ? diagnosticServiceUrl.ToString() : string.Empty);
        }
    }
}
