using System;
using System.Linq;
using System.Text;

namespace Sync.Common.Utils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Normalizes the string; returns false instead of throwing when the string holds invalid code points.
        /// </summary>
        public static bool TryNormalize(this string value, NormalizationForm form, out string normalized)
        {
            try
            {
                normalized = value.Normalize(form);
                return true;
            }
            catch (ArgumentException)
            {
                normalized = null;
                return false;
            }
        }

        /// <summary>
        /// Tells whether the string is normalized; false instead of throwing when the string holds invalid code points.
        /// </summary>
        public static bool IsNormalizedSafe(this string value, NormalizationForm form)
        {
            try
            {
                return value.IsNormalized(form);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public static bool ContainsOnlyAsciiChars(this string value)
        {
            return value.All(c => c < 128);
        }
    }
}
