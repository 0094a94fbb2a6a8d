/*
 * Actions and transitions that make up the task state tables; a transition pairs a starting state
 * and an action with the resulting state.
 */
namespace Welletec.Pilot.Core.WorkFlow
{
    public enum Action
    {
        SetAssigned,
        SetInProgress,
        SetRevoked,
        SetRevokedWithReason,
        SetReturnedAfterValidation,
        SetSendForRework,
        SetOnValidation,
        SetCompleted
    }

    public class Transition
    {
        public Action Action { get; set; }

        public DataClasses.State FromState { get; set; }

        public DataClasses.State ToState { get; set; }

        /// <summary>
        /// If no target is given the transition leads to None.
        /// </summary>
        public Transition(DataClasses.State fromState, Action action, DataClasses.State toState = DataClasses.State.None)
        {
            FromState = fromState;
            Action = action;
            ToState = toState;
        }

        /// <summary>
        /// Equality ignores ToState: two transitions with the same action and starting state are
        /// equal even if they lead elsewhere.
        /// </summary>
        protected bool Equals(Transition other)
        {
            return Action == other.Action && FromState == other.FromState;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Transition)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash mixes the same two fields as Equals so equal transitions hash alike;
                // unchecked keeps the multiplication from throwing in a checked context.
                return ((int)Action * 397) ^ ((int)FromState);
            }
        }
    }
}
