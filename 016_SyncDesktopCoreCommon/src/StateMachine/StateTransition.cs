/*
 * Describes one move between two states and serves as the key in the machine's transition set;
 * equality and the hash use both states, and two null states count as equal.
 */
namespace Sync.Desktop.Core.Common.StateMachine
{
    /// <summary>
    /// A transition between two states, compared by value.
    /// </summary>
    public class StateTransition<TState>
    {
        public StateTransition(TState fromState, TState toState)
        {
            FromState = fromState;
            ToState = toState;
        }

        #region properties

        public TState FromState { get; private set; }

        public TState ToState { get; private set; }

        #endregion

        public override bool Equals(object obj)
        {
            var other = obj as StateTransition<TState>;

            return other != null && Equals(FromState, other.FromState) && Equals(ToState, other.ToState);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR usually keeps X to Y and Y to X apart, which a
            // plain XOR would hash alike.
            return ((FromState == null ? 0 : FromState.GetHashCode()) * 397) ^ (ToState == null ? 0 : ToState.GetHashCode());
        }

        public override string ToString()
        {
            return string.Format("[{0}] -> [{1}]", FromState, ToState);
        }
    }
}
