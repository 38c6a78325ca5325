/*
 * Checks aggregate counters fed by Counter<T>. HistoryAggregateCounter keeps the last N values and
 * raises AggregateChanged on each one. SpikeCollectionFilter drops extreme values before the
 * aggregate is taken. FixedBatchSizeAggregateCounter shows a new aggregate only when a whole batch
 * has arrived.
 */
using System.Linq;
using Sync.Common.Utils.Collections.Filters;
using Sync.Common.Utils.Counters;
using Xunit;

namespace Sync.Tests.Foundation
{
	public class CountersTests
	{
		[Fact]
		public void HistoryCounterAggregatesTheLastValues()
		{
			var counter = new Counter<int>();
			var history = new HistoryAggregateCounter<int>(counter, 3);
			var changes = 0;
			history.AggregateChanged += (sender, args) => changes++;

			// Traced with a window of 3: 100, 5, 2, 9 keeps 5, 2, 9, so the sum is 16, min 2, max
			// 9, and the integer average is 16 / 3 = 5. Each of the four values raises the event
			// once.
			foreach (var value in new[] { 100, 5, 2, 9 })
				counter.Value = value;

			var aggregate = history.GetAggregate();
			Assert.Equal(4, changes);
			Assert.Equal(3, aggregate.Count);
			Assert.Equal(16, aggregate.Sum);
			Assert.Equal(2, aggregate.Min);
			Assert.Equal(9, aggregate.Max);
			Assert.Equal(5, aggregate.Average);
		}

		[Fact]
		public void SpikeFilterDropsTheExtremes()
		{
			var counter = new Counter<double>();
			var history = new HistoryAggregateCounter<double>(counter, 10, new SpikeCollectionFilter<double>(1));

			// With 1 dropped from each end, 0 and 1000 go and 10, 20, 30 remain: count 3, average
			// 20.
			foreach (var value in new[] { 1000.0, 10, 20, 30, 0 })
				counter.Value = value;

			var aggregate = history.GetAggregate();
			Assert.Equal(3, aggregate.Count);
			Assert.Equal(20.0, aggregate.Average);
			// Two values are too few to trim one from each end, so both come back, in ascending
			// order.
			Assert.Equal(new[] { 1.0, 2 }, new SpikeCollectionFilter<double>(1).Filter(new[] { 2.0, 1 }).ToArray());
		}

		[Fact]
		public void BatchSizeCounterRefreshesOnEveryBatch()
		{
			var counter = new Counter<int>();
			// Batch size 2: after 4 nothing is shown yet; after 6 the batch 4, 6 gives count 2 and
			// average 5, and 8 begins the next batch.
			var batched = new FixedBatchSizeAggregateCounter<int>(new HistoryAggregateCounter<int>(counter, 10), 2);

			counter.Value = 4;
			Assert.Equal(0, batched.GetAggregate().Count);

			counter.Value = 6;
			counter.Value = 8;
			Assert.Equal(2, batched.GetAggregate().Count);
			Assert.Equal(5, batched.GetAggregate().Average);
		}
	}
}
