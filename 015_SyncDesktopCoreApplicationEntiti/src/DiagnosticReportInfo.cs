/*
 * Groups a diagnostic report's Guid, status and creation result, which are set only through the
 * constructors.
 */
using System;

namespace Sync.Desktop.Core.Application.Entities
{
    public class DiagnosticReportInfo
    {
        /// <summary>
        /// The string ID is parsed by new Guid, which throws on null or on text not in a Guid
        /// format.
        /// </summary>
        public DiagnosticReportInfo(string id, DiagnosticReportStatus status, DiagnosticReportCreationResult creationResult)
            : this(new Guid(id), status, creationResult)
        {
        }

        public DiagnosticReportInfo(Guid id, DiagnosticReportStatus status, DiagnosticReportCreationResult creationResult)
        {
            ID = id;
            Status = status;
            CreationResult = creationResult;
        }

        public Guid ID { get; private set; }

        public DiagnosticReportStatus Status { get; private set; }

        public DiagnosticReportCreationResult CreationResult { get; private set; }
    }
}
