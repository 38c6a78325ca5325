/*
 * Disposable updater whose queued changes are finalized by calling Complete.
 */
using System;

namespace Sync.Desktop.Core.Items
{
	public interface IBatchUpdater : IDisposable
	{
		void Complete();
	}
}
