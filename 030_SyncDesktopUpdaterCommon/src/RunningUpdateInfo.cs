/*
 * Pairs an optional process to launch after a successful update with a timeout flag, compared by
 * value: two instances are equal when their ProcessStartParameters match by value and their flags
 * match.
 */
namespace Sync.Desktop.Updater.Common
{
    public class RunningUpdateInfo
    {
        public ProcessStartParameters ProcessToStartOnSuccessfullUpdate { get; set; }
        public bool HasTimedOut { get; set; }

        public static bool operator ==(RunningUpdateInfo left, RunningUpdateInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(RunningUpdateInfo left, RunningUpdateInfo right)
        {
            return !Equals(left, right);
        }

        #region Equality members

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
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((RunningUpdateInfo) obj);
        }

        /// <summary>
        /// The hash mixes mutable properties, so changing them while an instance sits in a
        /// hash-based collection leaves it in the wrong bucket; for a null process and HasTimedOut
        /// true the result is 0 * 397 ^ 1 = 1.
        /// </summary>
        public override int GetHashCode()
        {
            return ((ProcessToStartOnSuccessfullUpdate != null ? ProcessToStartOnSuccessfullUpdate.GetHashCode() : 0)*397) ^ HasTimedOut.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("ProcessToStartOnSuccessfullUpdate: {0}, HasTimedOut: {1}", ProcessToStartOnSuccessfullUpdate, HasTimedOut);
        }

        protected bool Equals(RunningUpdateInfo other)
        {
            return object.Equals(ProcessToStartOnSuccessfullUpdate, other.ProcessToStartOnSuccessfullUpdate) && HasTimedOut.Equals(other.HasTimedOut);
        }

        #endregion
    }
}
