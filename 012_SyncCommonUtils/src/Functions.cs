using System;

namespace Sync.Common.Utils
{
    public static class Functions
    {
        /// <summary>
        /// The smaller of the two values (the first when they are equal).
        /// </summary>
        public static T Min<T>(T first, T second) where T : IComparable<T>
        {
            return second.CompareTo(first) < 0 ? second : first;
        }
    }
}
