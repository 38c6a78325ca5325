/*
 * Builds the registry of sync engine known issues: one corruption issue and one inconsistency
 * issue for each of the three databases. The six issue objects are created once per registry
 * instance and handed to the base class constructor.
 */
using System.Collections.Generic;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
  public sealed class SyncEngineKnownIssueRegistry : SelfDiagnosticKnownIssueRegistry
  {
    public SyncEngineKnownIssueRegistry()
      : base(CreateKnownIssues())
    {
    }

    private static IEnumerable<ISelfDiagnosticKnownIssue> CreateKnownIssues()
    {
      var knownIssues = new List<ISelfDiagnosticKnownIssue>();

      /* Configuration Db */
      knownIssues.Add(new ConfigurationDbCorruptedIssue());
      knownIssues.Add(new ConfigurationDbInconsistentIssue());

      /* Items Db */
      knownIssues.Add(new ItemsDbCorruptedIssue());
      knownIssues.Add(new ItemsDbInconsistentIssue());

      /* Personalization Db */
      knownIssues.Add(new PersonalizationDbCorruptedIssue());
      knownIssues.Add(new PersonalizationDbInconsistentIssue());

      return knownIssues;
    }
  }
}
