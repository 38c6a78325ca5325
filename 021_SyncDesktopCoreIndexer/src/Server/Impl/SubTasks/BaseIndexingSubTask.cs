/*
 * Base for server indexing sub-tasks: it requires a non-null shared indexing context at
 * construction and exposes it, leaving Run to subclasses.
 */
#region Using Directives

using System.Threading;

using NLog;

using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Configuration;

#endregion

namespace  Sync.Desktop.Core.Indexer.Server.Impl.SubTasks
{
	public abstract class BaseIndexingSubTask : IServerIndexingSubTask
	{
		protected BaseIndexingSubTask(ServerIndexingContext context)
		{
			Guard.NotNull(context, "context");

			this.Context = context;
		}

		public ServerIndexingContext Context { get; private set; }

		/// <summary>
		/// Runs the task
		/// </summary>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Indicates whether to continue</returns>
		public abstract bool Run(CancellationToken cancellationToken);
	}
}
