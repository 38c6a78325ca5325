/*
 * Loads the merged admin policy for this client from the metadata service and hands its value and
 * revision to the policy manager, unless the manager already holds an admin policy.
 */
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Policies;

namespace Sync.Desktop.Core.Indexer.Server.Impl.SubTasks
{
	public class IndexPolicySubTask : BaseIndexingSubTask
	{
		private readonly IPolicyManager policyManager;
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public IndexPolicySubTask(IPolicyManager policyManager, ServerIndexingContext context) : base(context)
		{
			Guard.NotNull(policyManager, "policyManager");
			this.policyManager = policyManager;
		}

		public override bool Run(System.Threading.CancellationToken cancellationToken)
		{
			try {
				// An existing admin policy skips the fetch and counts as success.
				if (policyManager.HasAdminPolicy) {
					return true;
				}

				var result = Context.MetadataServiceClient.GetMergedAdminPolicyAsync(
						Context.ConfigurationManager.CurrentConfiguration.Client.ClientID.ToString()).Await();

				policyManager.SetAdminPolicyAndApplyNonConfirmableRules(result.Value, result.Revision);

				return true;
			}
			catch (System.Exception e) {
				Logger.Error(e, "Failed to index policy.");
				return false;
			}
		}
	}
}
