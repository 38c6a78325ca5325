using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Sync.Common.Utils
{
    public static class EnumHelper
    {
        /// <summary>
        /// The attribute of the given type that the enum member carries, or null.
        /// </summary>
        public static TAttribute GetAttributeForEnumMember<TAttribute>(Enum value) where TAttribute : Attribute
        {
            var field = value.GetType().GetField(value.ToString());
            return field == null ? null : field.GetCustomAttributes(typeof(TAttribute), false).OfType<TAttribute>().FirstOrDefault();
        }

        /// <summary>
        /// Parses the text as the value of an EnumMember attribute or, failing that, as a member name (ignoring case).
        /// </summary>
        public static bool TryParseEnumWithMemberAttributes<T>(string text, out T value) where T : struct
        {
            foreach (T member in Enum.GetValues(typeof(T)))
            {
                var attribute = GetAttributeForEnumMember<EnumMemberAttribute>((Enum)(object)member);
                if (attribute != null && attribute.Value == text)
                {
                    value = member;
                    return true;
                }
            }

            return Enum.TryParse(text, true, out value);
        }
    }
}
