using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Utils.TypeSwitch;

namespace Sync.Common.Utils.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Tells whether the value equals one of the given values.
        /// </summary>
        public static bool IsOneOf<T>(this T value, params T[] values)
        {
            return values.Contains(value, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Throws ArgumentNullException (as Guard.NotNull does) when the value is null.
        /// </summary>
        public static void NotNull<T>(this T value, string paramName) where T : class
        {
            Guard.NotNull(value, paramName);
        }

        /// <summary>
        /// Starts a type switch on the runtime type of the value.
        /// </summary>
        public static TypeSwitchWithParameter<T> OnType<T>(this T value)
        {
            return Switch.OnType(value);
        }

        /// <summary>
        /// Tells whether the type is <typeparamref name="T"/> or derives from it or implements it.
        /// </summary>
        public static bool Is<T>(this Type type)
        {
            return typeof(T).IsAssignableFrom(type);
        }

        public static string ToUpperString<T>(this T value)
        {
            return value.ToString().ToUpperInvariant();
        }

        public static string ToLowerString<T>(this T value)
        {
            return value.ToString().ToLowerInvariant();
        }

        public static Func<object> ToFunc(this Action action)
        {
            return () =>
            {
                action();
                return null;
            };
        }
    }
}
