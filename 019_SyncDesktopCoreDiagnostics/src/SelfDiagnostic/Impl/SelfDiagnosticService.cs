/*
 * Runs one self-diagnostic scan: it creates a single context, then walks the requested ids in
 * array order. For each id it resolves the known issue from the registry, builds its handler on
 * that context and runs it. Each outcome is logged, and only detected issues go into the result.
 */
using System.Collections.Generic;
using NLog;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic.Impl
{
	/// <summary>
	/// Runs the handler of each requested known issue in one shared context, in the order given.
	/// </summary>
	public class SelfDiagnosticService : ISelfDiagnosticService
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly ISelfDiagnosticKnownIssueRegistry knownIssueRegistry;
		private readonly ISelfDiagnosticContextFactory contextFactory;

		public SelfDiagnosticService(ISelfDiagnosticKnownIssueRegistry knownIssueRegistry, ISelfDiagnosticContextFactory contextFactory)
		{
			Guard.NotNull(knownIssueRegistry, "knownIssueRegistry");
			Guard.NotNull(contextFactory, "contextFactory");

			this.knownIssueRegistry = knownIssueRegistry;
			this.contextFactory = contextFactory;
		}

		public SelfDiagnosticScanResult RunDiagnosticScan(SelfDiagnosticKnownIssueId[] knownIssueIds, bool enableAutoRecovery)
		{
			Guard.NotNull(knownIssueIds, "knownIssueIds");

			// One context per call, passed to every handler of this scan.
			var context = contextFactory.CreateContext();
			var issues = new List<SelfDiagnosticScanIssue>();

			foreach (var knownIssueId in knownIssueIds)
			{
				// An unknown id makes the registry throw ArgumentException, which ends the scan
				// with no result. A duplicate id runs its handler again.
				var result = knownIssueRegistry.GetKnownIssue(knownIssueId).CreateDiagnosticHandler(context).Run(enableAutoRecovery);

				Logger.Info("Self diagnostic '{0}': detected {1}, resolved {2}.", knownIssueId, result.IsIssueDetected, result.IsIssueResolved);

				// Issues that were not detected are left out, so an empty id array gives an empty
				// Issues list.
				if (result.IsIssueDetected)
				{
					issues.Add(new SelfDiagnosticScanIssue(knownIssueId, result.IsIssueResolved));
				}
			}

			return new SelfDiagnosticScanResult(issues);
		}
	}
}
