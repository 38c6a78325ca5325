/*
 * Starts diagnostic report creation, with or without upload, returning a DiagnosticReportInfo; a
 * report can later be looked up by its Guid.
 */
using System;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Common.Diagnostics
{
    public interface IAsyncDiagnosticReportCreator
    {
        DiagnosticReportInfo BeginReportCreationAndSending();

        DiagnosticReportInfo BeginReportCreationWithoutUpload();

        DiagnosticReportInfo GetDiagnosticReportInfo(Guid id);
    }
}
