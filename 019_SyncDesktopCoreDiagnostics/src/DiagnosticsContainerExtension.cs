/*
 * Unity extension that maps IDiagnosticReportBuilder to DiagnosticReportBuilder. With no lifetime
 * manager, each resolve yields a fresh builder with an empty provider list.
 */
using Microsoft.Practices.Unity;
using Sync.Desktop.Core.Diagnostics.Impl;

namespace Sync.Desktop.Core.Diagnostics
{
    public class DiagnosticsContainerExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Container.RegisterType<IDiagnosticReportBuilder, DiagnosticReportBuilder>();
        }
    }
}
