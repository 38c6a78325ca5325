namespace Sync.Common.Utils
{
    /// <summary>
    /// A change of a value: its old and its new state.
    /// </summary>
    public class Change<T>
    {
        public Change(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }
}
