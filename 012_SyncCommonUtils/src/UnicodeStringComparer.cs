/*
 * Compares strings after bringing both into Unicode decomposed form D, so a precomposed letter
 * such as U+00E9 matches e followed by U+0301. Two shared instances wrap the ordinal and
 * ordinal-ignore-case comparers. Strings that pass the ASCII or already-normalized checks skip
 * normalization, and a string whose normalization fails is compared as it is.
 */
using System;
using System.Text;

using Sync.Common.Utils.Extensions;

namespace Sync.Common.Utils
{
    public sealed class UnicodeStringComparer : StringComparer
    {
        #region Internal data

        private static UnicodeStringComparer ignoreCaseComparer;
        private static UnicodeStringComparer normalizedComparer;

        // the wrapped StringComparer instance
        private readonly StringComparer stringComparer;

        #endregion

        private UnicodeStringComparer(bool ignoreCase)
        {
            this.stringComparer = ignoreCase ? OrdinalIgnoreCase : Ordinal;
        }

        public static UnicodeStringComparer NormalizedIgnoreCase
        {
            get
            {
                // Created on first access and reused after that.
                if (UnicodeStringComparer.ignoreCaseComparer == null)
                    UnicodeStringComparer.ignoreCaseComparer = new UnicodeStringComparer(true);

                return UnicodeStringComparer.ignoreCaseComparer;
            }
        }

        public static UnicodeStringComparer Normalized
        {
            get
            {
                if (UnicodeStringComparer.normalizedComparer == null)
                    UnicodeStringComparer.normalizedComparer = new UnicodeStringComparer(false);

                return UnicodeStringComparer.normalizedComparer;
            }
        }

        public override int Compare(string x, string y)
        {
            // Null sorts before any string, and two nulls compare equal.
            if (ReferenceEquals(x, y))
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            return this.stringComparer.Compare(NormalizeIfNeed(x), NormalizeIfNeed(y));
        }

        public override bool Equals(string x, string y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if ((x == null) || (y == null))
                return false;

            return this.stringComparer.Equals(NormalizeIfNeed(x), NormalizeIfNeed(y));
        }

        public override int GetHashCode(string obj)
        {
            // Normalizing here as well keeps hashes consistent with Equals, so strings that differ
            // only in composition hash alike.
            return this.stringComparer.GetHashCode(NormalizeIfNeed(obj));
        }

        private static string NormalizeIfNeed(string obj)
        {
            if (IsNormalized(obj))
                return obj;

            if (obj.TryNormalize(NormalizationForm.FormD, out string normalized))
                return normalized;

            return obj;
        }

        private static bool IsNormalized(string str)
        {
            // ASCII text is already in form D, so the normalization check is skipped for it.
            if (str.ContainsOnlyAsciiChars())
                return true;

            return str.IsNormalizedSafe(NormalizationForm.FormD);
        }
    }
}
