/*
 * Indexes the given known issues by Id once, at construction, and returns them by id. Ids it was
 * not given throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	public class SelfDiagnosticKnownIssueRegistry : ISelfDiagnosticKnownIssueRegistry
	{
		private readonly Dictionary<SelfDiagnosticKnownIssueId, ISelfDiagnosticKnownIssue> knownIssues;

		public SelfDiagnosticKnownIssueRegistry(IEnumerable<ISelfDiagnosticKnownIssue> knownIssues)
		{
			Guard.NotNull(knownIssues, "knownIssues");

			// ToDictionary throws ArgumentException if two issues share an Id, and ids compare by
			// Name.
			this.knownIssues = knownIssues.ToDictionary(issue => issue.Id);
		}

		public ISelfDiagnosticKnownIssue GetKnownIssue(SelfDiagnosticKnownIssueId knownIssueId)
		{
			Guard.NotNull(knownIssueId, "knownIssueId");

			ISelfDiagnosticKnownIssue knownIssue;
			if (!knownIssues.TryGetValue(knownIssueId, out knownIssue))
			{
				throw new ArgumentException(string.Format("Unknown self diagnostic issue '{0}'.", knownIssueId), "knownIssueId");
			}

			return knownIssue;
		}
	}
}
