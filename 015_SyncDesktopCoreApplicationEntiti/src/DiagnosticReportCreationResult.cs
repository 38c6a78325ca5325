/*
 * Outcome of creating a diagnostic report: a server report ID and a local file path.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public class DiagnosticReportCreationResult
    {
        public int ReportId { get; set; }

        public string LocalPath { get; set; }

        public bool ReportWasSent
        {
            get
            {
                // A zero or negative ID counts as not sent.
                return ReportId > 0;
            }
        }

        public bool ReportPresentLocally
        {
            get
            {
                return !string.IsNullOrEmpty(LocalPath);
            }
        }
    }
}
