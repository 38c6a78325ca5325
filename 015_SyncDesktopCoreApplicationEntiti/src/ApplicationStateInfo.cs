/*
 * Holds the client's state paired with a substate, both set once in the constructor and compared
 * by value. The == and != operators go through the static object.Equals. That call settles null
 * and same-reference cases itself and otherwise calls the Equals(object) override, which hands off
 * to the typed Equals that compares both parts.
 */
using Sync.Common.Utils.Attributes;

namespace Sync.Desktop.Core.Application.Entities
{
    [Immutable]
    public class ApplicationStateInfo
    {
        public ApplicationState State { get; private set; }
        
        public ApplicationSubstate Substate { get; private set; }

        public ApplicationStateInfo(ApplicationState state)
            : this(state, ApplicationSubstate.None)
        {
        }

        public ApplicationStateInfo(ApplicationState state, ApplicationSubstate substate)
        {
            State = state;
            Substate = substate;
        }

        public static bool operator ==(ApplicationStateInfo left, ApplicationStateInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ApplicationStateInfo left, ApplicationStateInfo right)
        {
            return !Equals(left, right);
        }

        public bool Equals(ApplicationStateInfo other)
        {
            // This == goes through the overloaded operator and so through object.Equals, which
            // returns false for a null argument without calling back into this method.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other.State, State) && Equals(other.Substate, Substate);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            if (obj.GetType() != typeof(ApplicationStateInfo))
            {
                return false;
            }

            return Equals((ApplicationStateInfo)obj);
        }

        public override int GetHashCode()
        {
            // Multiplication binds before the XOR. A State hashing to 1 and a Substate hashing to
            // 2 give 1 * 397 ^ 2 = 399.
            return State.GetHashCode() * 397 ^ Substate.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("State: {0}, Substate: {1}", State, Substate);
        }
    }
}
