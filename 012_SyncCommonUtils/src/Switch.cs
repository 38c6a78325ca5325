using Sync.Common.Utils.TypeSwitch;

namespace Sync.Common.Utils
{
    /// <summary>
    /// Entry point of a type switch without a result: Switch.OnType(value).Case&lt;T&gt;(...).
    /// </summary>
    public static class Switch
    {
        public static TypeSwitchWithParameter<T> OnType<T>(T value)
        {
            return new TypeSwitchWithParameter<T>(value.GetType(), value);
        }
    }
}
