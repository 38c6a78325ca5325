/*
 * Holds an old and a new value of one type, both set only by the constructor.
 */
namespace Sync.Common.Utils
{
    public class ValueChange<T>
    {
        public ValueChange(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }
}
