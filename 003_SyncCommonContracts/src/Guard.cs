using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Sync.Common.Contracts
{
    /// <summary>
    /// Provides simple methods for checking conditions and preconditions, and to
    /// throw an appropriate exception if those conditions are not met.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Asserts that the provided condition argument is true. If the
        /// condition evaluates to false, an InvalidOperationException is
        /// thrown with the provided <paramref name="conditionViolationMessage" />.
        /// </summary>
        /// <remarks>
        /// Assert is used to check for conditions that are invariant. In other
        /// words, Assert can be used to catch unexpected situations such as
        /// unrecoverable internal states.
        /// </remarks>
        [DebuggerNonUserCode]
        public static void Assert(bool condition, String conditionViolationMessage)
        {
            if (!condition)
            {
                throw new InvalidOperationException("Assert condition violated: " + conditionViolationMessage + ".");
            }
        }

        /// <summary>
        /// Requires that the value of the specified param is not null.
        /// </summary>
        [DebuggerNonUserCode]
        public static void NotNull<T>(T? param, String paramName) where T : struct
        {
            if (param == null)
            {
                throw new ArgumentNullException(paramName, "NotNull condition violated.");
            }
        }

        /// <summary>
        /// Requires that the value of the specified param is not null.
        /// </summary>
        [DebuggerNonUserCode]
        public static void NotNull<T>(T? param, String paramName, String conditionViolationMessage) where T : struct
        {
            if (param == null)
            {
                throw new ArgumentNullException(paramName, "NotNull condition violated: " + conditionViolationMessage + ".");
            }
        }

        /// <summary>
        /// Requires that the value of the specified param is not null.
        /// </summary>
        [DebuggerNonUserCode]
        public static void NotNull<T>(T param, String paramName) where T : class
        {
            if (param == null)
            {
                throw new ArgumentNullException(paramName, "NotNull condition violated.");
            }
        }

        /// <summary>
        /// Requires that the value of the specified param is not null.
        /// </summary>
        [DebuggerNonUserCode]
        public static void NotNull<T>(T param, String paramName, String conditionViolationMessage) where T : class
        {
            if (param == null)
            {
                throw new ArgumentNullException(paramName, "NotNull condition violated: " + conditionViolationMessage + ".");
            }
        }

        /// <summary>
        /// Requires that the value of the specified param is not null or an empty array
        /// with zero items.
        /// </summary>
        [DebuggerNonUserCode]
        public static void NotNullOrEmpty<T>(T[] param, String paramName)
        {
            if (param == null)
            {
                throw new ArgumentNullException(paramName, "NotNullOrEmpty condition violated.");
            }
            if (param.Length == 0)
            {
                throw new ArgumentOutOfRangeException(paramName, param, "NotNullOrEmpty condition violated.");
            }
        }

        /// <summary>
        /// Requires that the value of the specified param is not null or an empty collection
        /// with zero items.
        /// </summary>
        [DebuggerNonUserCode]
        public static void NotNullOrEmpty<T>(ICollection<T> param, String paramName)
        {
            if (param == null)
            {
                throw new ArgumentNullException(paramName, "NotNullOrEmpty condition violated.");
            }
            if (param.Count == 0)
            {
                throw new ArgumentOutOfRangeException(paramName, param, "NotNullOrEmpty condition violated.");
            }
        }

        /// <summary>
        /// Requires that the value of the specified param is not null or an empty string.
        /// </summary>
        [DebuggerNonUserCode]
        public static void NotNullOrEmpty(String param, String paramName)
        {
            if (param == null)
            {
                throw new ArgumentNullException(paramName, "NotNullOrEmpty condition violated.");
            }
            if (param.Length == 0)
            {
                throw new ArgumentOutOfRangeException(paramName, param, "NotNullOrEmpty condition violated.");
            }
        }

        /// <summary>
        /// Requires that the value of the specified param is not null or an empty string.
        /// </summary>
        [DebuggerNonUserCode]
        public static void NotNullOrEmpty(String param, String paramName, String conditionViolationMessage)
        {
            if (param == null)
            {
                throw new ArgumentNullException(paramName, "NotNullOrEmpty condition violated.");
            }
            if (param.Length == 0)
            {
                throw new ArgumentOutOfRangeException(paramName, param, "NotNullOrEmpty condition violated: " + conditionViolationMessage + ".");
            }
        }

        /// <summary>
        /// Requires that the value of the specified param is not null or an empty string nor a whitespace string.
        /// </summary>
        [DebuggerNonUserCode]
        public static void NotNullOrWhitespace(String param, String paramName)
        {
            if (param == null)
            {
                throw new ArgumentNullException(paramName, "NotNullOrWhitespace condition violated.");
            }
            if (String.IsNullOrWhiteSpace(param))
            {
                throw new ArgumentOutOfRangeException(paramName, param, "NotNullOrWhitespace condition violated.");
            }
        }

        /// <summary>
        /// Requires that the value of the specified param is not null or an empty string nor a whitespace string.
        /// </summary>
        [DebuggerNonUserCode]
        public static void NotNullOrWhitespace(String param, String paramName, String conditionViolationMessage)
        {
            if (param == null)
            {
                throw new ArgumentNullException(paramName, "NotNullOrWhitespace condition violated.");
            }
            if (String.IsNullOrWhiteSpace(param))
            {
                throw new ArgumentOutOfRangeException(paramName, param, "NotNullOrWhitespace condition violated: " + conditionViolationMessage + ".");
            }
        }

        /// <summary>
        /// Requires that the provided argument condition is true.
        /// If the condition evaluates to false, an ArgumentException is
        /// thrown that identifies the provided paramName.
        /// </summary>
        /// <remarks>
        /// Requires is used to check for preconditions of a method.
        /// Requires should typically be called at the beginning of a method.
        /// </remarks>
        [DebuggerNonUserCode]
        public static void Requires(bool condition, String paramName)
        {
            if (!condition)
            {
                throw new ArgumentException("Requires condition violated.", paramName);
            }
        }

        /// <summary>
        /// Requires that the provided argument condition is true.
        /// If the condition evaluates to false, an ArgumentException is
        /// thrown that identifies the provided paramName and <paramref name="conditionViolationMessage" />.
        /// </summary>
        /// <remarks>
        /// Requires is used to check for preconditions of a method.
        /// Requires should typically be called at the beginning of a method.
        /// </remarks>
        [DebuggerNonUserCode]
        public static void Requires(bool condition, String paramName, String conditionViolationMessage)
        {
            if (!condition)
            {
                throw new ArgumentException("Requires condition violated: " + conditionViolationMessage + ".", paramName);
            }
        }
    }
}
