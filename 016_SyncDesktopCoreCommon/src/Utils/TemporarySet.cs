/*
 * Set whose items expire a fixed lifetime after they were last added, measured on the time
 * service. Each item maps to its add time in a plain Dictionary; expired entries are not purged by
 * a timer but removed lazily when Contains, Remove or enumeration meets them. Add on an existing
 * item refreshes its time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sync.Desktop.Core.Common.Time;


namespace Sync.Desktop.Core.Common.Utils
{
    public class TemporarySet<T> : IEnumerable<T>
    {
        #region fields
        private readonly Dictionary<T, TimeSpan> dict = new Dictionary<T, TimeSpan>();
        private readonly TimeSpan itemLifeTime;
        private readonly ITimeService timeService;
        #endregion fields

        #region constructors

        public TemporarySet(ITimeService timeService, TimeSpan itemLifeTime)
        {
            this.timeService = timeService;
            this.itemLifeTime = itemLifeTime;
        }
        #endregion constructors

        #region methos

        public void Add(T item)
        {
            // Overwrites any earlier time, so re-adding an item restarts its lifetime.
            dict[item] = timeService.GetCurrentTime();
        }

        public void Clear()
        {
            dict.Clear();
        }

        public bool Contains(T item)
        {
            TimeSpan time;
            if (dict.TryGetValue(item, out time))
            {
                // An expired item is removed here; with a 10 s lifetime and an add at 100 s, a
                // check at 111 s drops it and returns false.
                if (timeService.GetCurrentTime() - time > itemLifeTime)
                {
                    dict.Remove(item);
                    return false;
                }
                return true;
            }

            return false;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The iterator body runs on the first MoveNext, so the cutoff time is taken then and
            // used for the whole pass.
            TimeSpan currentTime = timeService.GetCurrentTime();

            // ToArray snapshots the entries so removing expired items from dict during the loop
            // does not break enumeration.
            foreach (KeyValuePair<T, TimeSpan> item in dict.ToArray())
            {
                if (currentTime - item.Value < itemLifeTime)
                {
                    yield return item.Key;
                }
                else
                {
                    dict.Remove(item.Key);
                }
            }
        }

        public bool Remove(T item)
        {
            // Returns whether the item was still live; an expired entry is removed either way and
            // reports false.
            bool result = Contains(item);
            dict.Remove(item);
            return result;
        }

        #endregion methos

        #region IEnumerable implementation
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion IEnumerable implementation
    }
}
