/*
 * Gives three nullable updater timestamps value semantics: == and != go through static
 * object.Equals, which reaches the Equals(object) override; after null, reference and exact-type
 * checks, it compares all three timestamps pairwise, and GetHashCode mixes the same fields so
 * equal states hash alike.
 */
using System;
using System.Xml.Serialization;

namespace Sync.Desktop.Updater.Application.Core.Impl
{
    public class UpdaterState
    {
        /// <summary>
        /// IsNullable makes the serializer write a missing timestamp as an xsi:nil element instead
        /// of leaving it out.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public DateTime? LastUpdateCheck { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? LastInstallAttempt { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? LastSuccessfullInstall { get; set; }

        public static bool operator ==(UpdaterState left, UpdaterState right)
        {
            // Static object.Equals returns true when both sides are null and false when only one
            // is, before calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(UpdaterState left, UpdaterState right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return string.Format("LastUpdateCheck: {0}, LastInstallAttempt: {1}, LastSuccessfullInstall: {2}", LastUpdateCheck, LastInstallAttempt, LastSuccessfullInstall);
        }

        #region Equals and GetHashCode implementation
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Because the types must match exactly, a derived-class instance never equals a plain
            // UpdaterState, even with identical timestamps.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((UpdaterState)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null timestamp hashes to zero.
                int hashCode = LastUpdateCheck.GetHashCode();
                hashCode = hashCode * 397 ^ LastInstallAttempt.GetHashCode();
                hashCode = hashCode * 397 ^ LastSuccessfullInstall.GetHashCode();
                return hashCode;
            }
        }

        protected bool Equals(UpdaterState other)
        {
            return LastUpdateCheck.Equals(other.LastUpdateCheck) && LastInstallAttempt.Equals(other.LastInstallAttempt) && LastSuccessfullInstall.Equals(other.LastSuccessfullInstall);
        }
        #endregion
    }
}
