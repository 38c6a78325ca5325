/*
 * Defines identifiers for six known sync engine issues: a corruption check and an inconsistency
 * check for each of the Configuration, Items and Personalization databases. It groups them into
 * four diagnostic sets. The quick sets hold only corruption checks, and the full sets add the
 * inconsistency checks. The application sets cover the Configuration database, and the user sets
 * cover Items and Personalization.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
  public static class SyncEngineKnownIssueIds
  {
    /* Configuration Db */
    public static readonly SelfDiagnosticKnownIssueId ConfigurationDbCorrupted = new SelfDiagnosticKnownIssueId("ConfigurationDbCorrupted");
    public static readonly SelfDiagnosticKnownIssueId ConfigurationDbInconsistent = new SelfDiagnosticKnownIssueId("ConfigurationDbInconsistent");

    /* Items Db */
    public static readonly SelfDiagnosticKnownIssueId ItemsDbCorrupted = new SelfDiagnosticKnownIssueId("ItemsDbCorrupted");
    public static readonly SelfDiagnosticKnownIssueId ItemsDbInconsistent = new SelfDiagnosticKnownIssueId("ItemsDbInconsistent");

    /* Personalization Db */
    public static readonly SelfDiagnosticKnownIssueId PersonalizationDbCorrupted = new SelfDiagnosticKnownIssueId("PersonalizationDbCorrupted");
    public static readonly SelfDiagnosticKnownIssueId PersonalizationDbInconsistent = new SelfDiagnosticKnownIssueId("PersonalizationDbInconsistent");

    /// <summary>
    /// Each getter builds a new array on every access, so changing a returned array does not affect
    /// other callers.
    /// </summary>
    public static SelfDiagnosticKnownIssueId[] QuickApplicationDiagnosticSet
    {
      get
      {
        return new[]
        {
          ConfigurationDbCorrupted
        };
      }
    }

    public static SelfDiagnosticKnownIssueId[] QuickUserDiagnosticSet { get { return new[] { ItemsDbCorrupted, PersonalizationDbCorrupted }; } }

    public static SelfDiagnosticKnownIssueId[] FullApplicationDiagnosticSet
    {
      get
      {
        return new[]
        {
          ConfigurationDbCorrupted,
          ConfigurationDbInconsistent
        };
      }
    }

    public static SelfDiagnosticKnownIssueId[] FullUserDiagnosticSet
    {
      get
      {
        // Each database's corruption check is listed before its inconsistency check.
        return new[]
        {
          ItemsDbCorrupted,
          ItemsDbInconsistent,
          PersonalizationDbCorrupted,
          PersonalizationDbInconsistent
        };
      }
    }
  }
}
