using System.Threading;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.Time.Impl;
using Sync.Desktop.Core.Indexer.Local.Impl.Queue;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Indexing;
using Xunit;
using Path = System.IO.Path;

namespace Sync.Tests.SyncJobs
{
	/// <summary>The local indexing queue as the watchers and the rules fill it and the local indexer takes from it.</summary>
	public class LocalIndexingQueueTests
	{
		[Fact]
		public void ARequestEqualToAQueuedOneIsMergedWithItAndItsSubscriberHearsTheResult()
		{
			var queue = new LocalIndexingRequestQueueSource(new ApplicationTimeService());
			LocalPath file = LocalPath.Create(Path.Combine(Path.GetTempPath(), "ProjB", "delta.txt"));
			bool heard = false;
			queue.Enqueue(new LocalIndexingRequest(new LocalItemKey(file, FileSystemEntryType.File))); // the file watcher's
			queue.Enqueue(new LocalIndexingRequest(new LocalItemKey(file, FileSystemEntryType.File), (k, successful) => heard = successful)); // a rule's, waiting for the result

			// as IndexLocalItemsTask takes a request and its processor ends it
			queue.Dequeue(CancellationToken.None).OnIndexingComplete(true);

			Assert.True(heard);
		}

		[Fact]
		public void AMappingScanThatTakesInAQueuedFileRequestStillCountsAsAQueuedFullScan()
		{
			var queue = new LocalIndexingRequestQueueSource(new ApplicationTimeService());
			LocalPath mapping = LocalPath.Create(Path.Combine(Path.GetTempPath(), "ProjB"));
			queue.Enqueue(new LocalIndexingRequest(new LocalItemKey(LocalPath.Create(Path.Combine(Path.GetTempPath(), "ProjB", "delta.txt")), FileSystemEntryType.File))); // the file watcher's

			// as LocalIndexer.EnqueueMappingIndexRequest asks for the mapped folder's full scan
			queue.Enqueue(new LocalIndexingRequest(new LocalItemKey(mapping, FileSystemEntryType.Folder), IndexingDepth.Complete, (k, successful) => { }));

			Assert.True(queue.HasFullScanQueued(new[] { mapping }));
		}
	}
}
