/*
 * Runs as an indexing sub-task that asks the organization manager to make sure contacts are
 * initialized. Any exception from that call is logged and turned into a false result, so nothing
 * escapes Run.
 */
#region Using Directives

using System;
using System.Threading;

using NLog;

using Sync.Common.Contracts;
using Sync.Desktop.Core.Contacts;

#endregion

namespace Sync.Desktop.Core.Indexer.Server.Impl.SubTasks
{
	public class IndexOrganizationSubTask : BaseIndexingSubTask	
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly IOrganizationManager organizationManager;

		public IndexOrganizationSubTask(IOrganizationManager organizationManager, 
			ServerIndexingContext context)
			: base(context)
		{
			Guard.NotNull(organizationManager, "organizationManager");

			this.organizationManager = organizationManager;
		}

		public override bool Run(CancellationToken cancellationToken)
		{
			try
			{
				this.organizationManager.EnsureContactsInitialized();
				// True tells the caller to continue once contacts are ready.
				return true;
			}
			catch (Exception e)
			{
				Logger.Error(e, "Failed to index contact list");
				// False follows the base contract's meaning that the caller should not continue.
				return false;
			}
		}
	}
}
