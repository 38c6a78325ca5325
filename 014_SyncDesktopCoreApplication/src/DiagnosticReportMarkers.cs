/*
 * Maps each report originator to a fixed marker string (Server, User or Application). Any other
 * enum value, such as an undefined cast integer, throws ArgumentOutOfRangeException.
 */
using System;

using Sync.Desktop.Core.Common.Diagnostics;

namespace Sync.Desktop.Core.Application
{
    public static class DiagnosticReportMarkers
    {
        public static string GetByOriginator(DiagnosticReportRequestOriginator originator)
        {
            switch (originator)
            {
                case DiagnosticReportRequestOriginator.Server:
                    return "Server";
                case DiagnosticReportRequestOriginator.User:
                    return "User";
                case DiagnosticReportRequestOriginator.Application:
                    return "Application";
                // A new originator value needs its own case here, or it throws.
                default:
                    throw new ArgumentOutOfRangeException("originator", originator, null);
            }
        }
    }
}
