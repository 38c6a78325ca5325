/*
 * Holds a pair of non-negative integer upload and download limits in an object that never changes.
 * The public constructor checks both values. The protected parameterless constructor sets nothing,
 * so it leaves both limits at 0; it is what creates the shared Default instance. Equality and
 * hashing use only the two limits, and the == and != operators go through Equals(object), so two
 * separately built instances with the same numbers compare equal.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Common.Entities
{
    /// <summary>
    /// Represents a read-only data structure of speed limits.
    /// </summary>
    public class SpeedLimits
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpeedLimits"/> class.
        /// </summary>
        /// <param name="uploadLimit">The upload speed limit.</param>
        /// <param name="downloadLimit">The download speed limit.</param>
        public SpeedLimits(int uploadLimit, int downloadLimit)
        {
            // Both limits must be zero or more. A negative upload limit fails this check before
            // either property is assigned.
            Guard.Requires(uploadLimit >= 0, nameof(uploadLimit));
            Guard.Requires(downloadLimit >= 0, nameof(downloadLimit));
            // The numbers are stored exactly as given, with no rounding or scaling.
            UploadLimit = uploadLimit;
            DownloadLimit = downloadLimit;
        }

        /// <summary>
        /// Defines the default speed limits.
        /// </summary>
        public static readonly SpeedLimits Default = new SpeedLimits();

        /// <summary>
        /// Initializes a new instance of the <see cref="SpeedLimits"/> class.
        /// For serialization purposes only.
        /// </summary>
        protected SpeedLimits()
        {
        }

        /// <summary>
        /// Gets the upload speed limit.
        /// </summary>
        public int UploadLimit { get; private set; }

        /// <summary>
        /// Gets the download speed limit.
        /// </summary>
        public int DownloadLimit { get; private set; }

        #region Comparison

        /// <summary>
        /// Determines whether two <see cref="SpeedLimits"/> specified events have the same value.
        /// </summary>
        /// <param name="left">The first <see cref="SpeedLimits"/> instance.</param>
        /// <param name="right">The second <see cref="SpeedLimits"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is the same as the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(SpeedLimits left, SpeedLimits right)
        {
            // object.Equals handles null on either side, so comparing against a null SpeedLimits
            // with == does not throw.
            return Equals(left, right);
        }

        /// <summary>
        /// Determines whether two <see cref="SpeedLimits"/> specified events have different values.
        /// </summary>
        /// <param name="left">The first <see cref="SpeedLimits"/> instance.</param>
        /// <param name="right">The second <see cref="SpeedLimits"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is different from the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(SpeedLimits left, SpeedLimits right)
        {
            return !Equals(left, right);
        }
        #endregion

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this
        /// instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Returning false for null here keeps obj.GetType below from running on a null
            // reference.
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type match is required, so an instance of a derived class with the same two
            // limits is not equal to a plain SpeedLimits.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((SpeedLimits)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplication binds tighter than XOR, so this is (UploadLimit * 397) ^
                // DownloadLimit. For upload 100 and download 50: 100 * 397 = 39700, and 39700 ^ 50
                // = 39718. Swapping the two values changes the result, so upload and download are
                // kept distinct.
                return UploadLimit * 397 ^ DownloadLimit;
            }
        }

        /// <summary>
        /// Indicates whether the current <see cref="SpeedLimits"/> instance is equal to another <see cref="SpeedLimits"/> instance.
        /// </summary>
        /// <param name="other">An <see cref="SpeedLimits"/> instance to compare with this instance.</param>
        /// <returns><c>true</c> if the current instance is equal to the <paramref name="other"/> parameter; otherwise, <c>false</c>.</returns>
        protected bool Equals(SpeedLimits other)
        {
            // This is reached only after Equals(object) has ruled out null and any other type, so
            // other is never null here.
            return UploadLimit == other.UploadLimit && DownloadLimit == other.DownloadLimit;
        }
        #endregion
    }
}
