/*
 * Attaches a single string, given at construction, to whatever code element it decorates.
 */
using System;

namespace Sync.Common.Utils.Attributes
{
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            StringValue = value;
        }
        /// <summary>
        /// Only the constructor sets this, so the string stays fixed once applied.
        /// </summary>
        public string StringValue { get; private set; }
    }
}
