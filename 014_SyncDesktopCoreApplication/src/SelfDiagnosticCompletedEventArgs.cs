/*
 * Copies the fixed issue IDs into a new list at construction, so later changes to the source do
 * not reach FixedIssues.
 */
using System;
using System.Collections.Generic;

using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Application
{
    public sealed class SelfDiagnosticCompletedEventArgs : EventArgs
    {
        public SelfDiagnosticCompletedEventArgs(IEnumerable<string> fixedIssueIds)
        {
            Guard.NotNull(fixedIssueIds, "fixedIssueIds");

            this.FixedIssues = new List<string>(fixedIssueIds);
        }

        public ICollection<string> FixedIssues { get; }
    }
}
