/*
 * Maps a value type to its arithmetic adapter, so counters and aggregates can be built without
 * naming one. Only TimeSpan, double and int are recognised; any other type argument raises
 * ArgumentException.
 */
namespace Sync.Common.Utils.Counters.Adapters
{
    using System;

    /// <summary>
    ///     Factory class to construct <see cref="IAggregateAdapter{T}"/> instances.
    /// </summary>
    public static class AggregateAdapterFactory
    {
        /// <summary>
        /// Constructs the default <see cref="IAggregateAdapter{T}"/> for the type <typeparamref name="T"/>.
        /// Supports the following types: <see cref="TimeSpan"/>, <see cref="double"/>, <see cref="int"/>.
        /// </summary>
        /// <typeparam name="T">The required type in the generic IAggregateAdapter of T.</typeparam>
        /// <returns>Created <see cref="IAggregateAdapter{T}"/> instance.</returns>
        public static IAggregateAdapter<T> GetDefaultAdapter<T>()
        {
            // The checks match the exact type, so nullable forms such as int? or other numeric
            // types fall through to the exception; each call returns a new adapter instance.
            if (typeof(T) == typeof(TimeSpan))
            {
                return (IAggregateAdapter<T>)(object)new TimeSpanAggregateAdapter();
            }

            if (typeof(T) == typeof(double))
            {
                return (IAggregateAdapter<T>)(object)new DoubleAggregateAdapter();
            }

            if (typeof(T) == typeof(int))
            {
                return (IAggregateAdapter<T>)(object)new IntAggregateAdapter();
            }

            throw new ArgumentException("Invalid type.");
        }
    }
}
