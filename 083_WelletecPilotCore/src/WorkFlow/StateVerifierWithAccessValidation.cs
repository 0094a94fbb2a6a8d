/*
 * Wraps another verifier and hides any transition the permission callback rejects, so both the
 * wrapped table and the caller's rights must allow a move.
 */
using System;

namespace Welletec.Pilot.Core.WorkFlow
{
    public class StateVerifierWithAccessValidation : IStateVerifier
    {
        private readonly IStateVerifier _stateVerifier;
        private readonly Func<Transition, bool> _checkPermission;

        public StateVerifierWithAccessValidation(IStateVerifier stateVerifier,  Func<Transition, bool> checkPermission)
        {
            if (stateVerifier == null)
                throw new ArgumentNullException(nameof(stateVerifier));

            if (checkPermission == null)
                throw new ArgumentNullException(nameof(checkPermission));


            _stateVerifier = stateVerifier;
            _checkPermission = checkPermission;
        }

        public Transition GetTransitionTo(DataClasses.State state)
        {
            var transition = _stateVerifier.GetTransitionTo(state);

            // The callback runs only when the wrapped verifier found a transition, so it never
            // receives null.
            return transition != null && _checkPermission(transition)
                ? transition
                : null;
        }

        /// <summary>
        /// Lookup by action is filtered by the permission check, like lookups by state and CanMoveNext.
        /// </summary>
        public Transition GetTransitionTo(Action proposedAction)
        {
            var transition = _stateVerifier.GetTransitionTo(proposedAction);

            return transition != null && _checkPermission(transition)
                ? transition
                : null;
        }

        /// <summary>
        /// Goes through the filtered state lookup, so a move the table allows but the person may
        /// not perform reports false.
        /// </summary>
        public bool CanMoveNext(DataClasses.State state)
        {
            return GetTransitionTo(state) != null;
        }
    }
}
