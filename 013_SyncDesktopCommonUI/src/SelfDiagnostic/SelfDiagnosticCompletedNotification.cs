/*
 * Carries the identifiers of issues that a self-diagnostic run fixed; the collection passes
 * Guard.NotNull and is kept by reference, not copied.
 */
using System.Collections.Generic;
using Sync.Common.Contracts;

namespace Sync.Desktop.Common.UI.SelfDiagnostic
{
	public sealed class SelfDiagnosticCompletedNotification
	{
		public SelfDiagnosticCompletedNotification(ICollection<string> fixedIssueIds)
		{
			Guard.NotNull(fixedIssueIds, "fixedIssueIds");
			FixedIssueIds = fixedIssueIds;
		}

		public ICollection<string> FixedIssueIds { get; }
	}
}
