namespace Sync.Common.Utils.Collections.Filters
{
    using System.Collections.Generic;

    /// <summary>
    ///     Filters a collection of values.
    /// </summary>
    /// <typeparam name="T">Type of the values.</typeparam>
    public interface ICollectionFilter<T>
    {
        IEnumerable<T> Filter(IEnumerable<T> collection);
    }
}
