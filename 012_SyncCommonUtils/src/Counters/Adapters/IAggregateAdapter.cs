namespace Sync.Common.Utils.Counters.Adapters
{
    /// <summary>
    ///     Type dependent arithmetic used by aggregates.
    /// </summary>
    /// <typeparam name="T">Type of the values.</typeparam>
    public interface IAggregateAdapter<T>
    {
        T Sum(T x, T y);

        T Divide(T x, double value);

        T Multiply(T x, double value);
    }
}
