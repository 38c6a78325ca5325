/*
 * Wraps the issues a scan detected. The sequence is stored as passed, not copied.
 */
using System.Collections.Generic;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	public sealed class SelfDiagnosticScanResult
	{
		public SelfDiagnosticScanResult(IEnumerable<SelfDiagnosticScanIssue> issues)
		{
			// Null is rejected, while an empty sequence means nothing was detected.
			Guard.NotNull(issues, "issues");

			Issues = issues;
		}

		/// <summary>
		/// The issues the scan detected.
		/// </summary>
		public IEnumerable<SelfDiagnosticScanIssue> Issues { get; private set; }
	}
}
