namespace Sync.Common.Utils.Counters
{
    /// <summary>
    ///     An aggregation of values.
    /// </summary>
    /// <typeparam name="T">Type of the values.</typeparam>
    public interface IAggregate<T>
    {
        T Average { get; }

        long Count { get; }

        T Max { get; }

        T Min { get; }

        T Sum { get; }
    }
}
