namespace Sync.Common.Entities.FileSystem
{
    using System;

    using Sync.Common.Utils;

    /// <summary>
    /// Represents a comparer, which compares the paths according to the provided rules.
    /// </summary>
    public sealed class UnicodePathComparer : PathComparer
    {
        private static readonly UnicodePathComparer NormalizationInsensitiveCaseSensitiveComparer =
            new UnicodePathComparer(false, true);

        private static readonly UnicodePathComparer NormalizationInsensitiveCaseInsensitiveComparer =
            new UnicodePathComparer(false, false);

        private static readonly UnicodePathComparer NormalizationSensitiveCaseInsensitiveComparer =
            new UnicodePathComparer(true, false);

        private static readonly UnicodePathComparer NormalizationSensitiveCaseSensitiveComparer =
            new UnicodePathComparer(true, true);

        internal UnicodePathComparer(bool isNormalizationSensitive, bool isCaseSensitive)
            : base(GetSegmentComparer(isNormalizationSensitive, isCaseSensitive))
        {
            this.IsNormalizationSensitive = isNormalizationSensitive;
            this.IsCaseSensitive = isCaseSensitive;
        }

        /// <summary>
        /// Gets an unicode path comparer instance which compares strings in a normalization-insensitive and case-insensitive manner.
        /// </summary>
        public static PathComparer NormalizationInsensitiveCaseInsensitive
        {
            get
            {
                return NormalizationInsensitiveCaseInsensitiveComparer;
            }
        }

        /// <summary>
        /// Gets an unicode path comparer instance which compares strings in a normalization-insensitive and case-sensitive manner.
        /// </summary>
        public static PathComparer NormalizationInsensitiveCaseSensitive
        {
            get
            {
                return NormalizationInsensitiveCaseSensitiveComparer;
            }
        }

        /// <summary>
        /// Gets an unicode path comparer instance which compares strings in a normalization-sensitive and case-sensitive manner.
        /// </summary>
        public static PathComparer NormalizationSensitiveCaseSensitive
        {
            get
            {
                return NormalizationSensitiveCaseSensitiveComparer;
            }
        }

        /// <summary>
        /// Gets an unicode path comparer instance which compares strings in a normalization-sensitive and case-insensitive manner.
        /// </summary>
        public static PathComparer NormalizationSensitiveCaseInsensitive
        {
            get
            {
                return NormalizationSensitiveCaseInsensitiveComparer;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the comparer is normalization sensitive.
        /// </summary>
        public bool IsNormalizationSensitive { get; }

        /// <summary>
        /// Gets a value indicating whether the comparer is case sensitive.
        /// </summary>
        public bool IsCaseSensitive { get; }

        /// <summary>
        /// Determines whether the given <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is UnicodePathComparer && this.Equals((UnicodePathComparer)obj);
        }

        /// <summary>Serves as a hash function for a particular type.</summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        public override int GetHashCode()
        {
            return (this.IsNormalizationSensitive.GetHashCode() * 397) ^ this.IsCaseSensitive.GetHashCode();
        }

        private static StringComparer GetSegmentComparer(bool isNormalizationSensitive, bool isCaseSensitive)
        {
            if (isNormalizationSensitive)
            {
                return isCaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
            }

            return isCaseSensitive ? UnicodeStringComparer.Normalized : UnicodeStringComparer.NormalizedIgnoreCase;
        }

        private bool Equals(UnicodePathComparer other)
        {
            return this.IsNormalizationSensitive == other.IsNormalizationSensitive && this.IsCaseSensitive == other.IsCaseSensitive;
        }
    }
}
