using Sync.Common.Utils.TypeSwitch;

namespace Sync.Common.Utils
{
    /// <summary>
    /// Entry point of a type switch with a result: Switch&lt;TResult&gt;.OnType(value).Case&lt;T&gt;(...).Result.
    /// </summary>
    public static class Switch<TResult>
    {
        public static TypeSwitchWithParameterAndResult<T, TResult> OnType<T>(T value)
        {
            return new TypeSwitchWithParameterAndResult<T, TResult>(value.GetType(), value);
        }
    }
}
