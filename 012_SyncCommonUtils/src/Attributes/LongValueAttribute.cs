/*
 * Attaches a 64-bit number to the element it decorates, readable through reflection as LongValue.
 * With no AttributeUsage given, it can be applied to any target, once per element.
 */
namespace Sync.Common.Utils.Attributes
{
    using System;

    /// <summary>
    ///     Attribute used to mark element as 64bit (long) integer.
    /// </summary>
    public class LongValueAttribute : Attribute
    {
        /// <summary>
        ///     Creates new instance of LongValueAttribute.
        /// </summary>
        /// <param name="value">Valu of the 64bit integer.</param>
        public LongValueAttribute(long value)
        {
            this.LongValue = value;
        }

        /// <summary>
        ///     Gets the value of 64bit integer.
        /// </summary>
        public long LongValue { get; private set; }
    }
}
