using System;
using System.Runtime.Serialization;
using Sync.Common.Utils.Attributes;

namespace Sync.Common.Utils.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The value of the member's StringValue attribute, or the member's name when it has none.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            var attribute = EnumHelper.GetAttributeForEnumMember<StringValueAttribute>(value);
            return attribute != null ? attribute.StringValue : value.ToString();
        }

        /// <summary>
        /// The value of the member's EnumMember attribute, or the member's name when it has none.
        /// </summary>
        public static string GetEnumMemberValue(this Enum value)
        {
            var attribute = EnumHelper.GetAttributeForEnumMember<EnumMemberAttribute>(value);
            return attribute != null && attribute.Value != null ? attribute.Value : value.ToString();
        }
    }
}
