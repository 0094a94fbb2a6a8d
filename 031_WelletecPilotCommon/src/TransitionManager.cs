using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Reads the transitions from the state machines the loader gives. A state attribute names its
    /// machine in its configuration; the machine maps each state to the transitions out of it, the
    /// empty state (SystemStates.NONE_STATE_ID) to those an object may start with. A transition
    /// whose AvailableForPositionsSource is empty is open to everyone; otherwise it lists org units
    /// and "&amp;name" entries for attributes holding org unit ids (see AttributePermissionInfo).
    /// </summary>
    public class TransitionManager : ITransitionManager
    {
        private readonly IStateDataLoader _stateDataLoader;

        public TransitionManager(IStateDataLoader stateDataLoader)
        {
            _stateDataLoader = stateDataLoader;
        }

        public IEnumerable<INTransition> GetAvailableTransitions(INAttribute attribute, IReadOnlyDictionary<string, DValue> attributes, INPerson person)
        {
            return GetAvailableTransitionsForState(attribute, GetCurrentState(attribute, attributes), attributes, person);
        }

        public IEnumerable<INTransition> GetAvailableTransitionsForState(INAttribute attribute, Guid state, IReadOnlyDictionary<string, DValue> attributes, INPerson person)
        {
            return GetAllTransitions(state, attribute).Where(x => IsTransitionAvailable(x, attributes, person)).ToList();
        }

        /// <summary>
        /// The target of the first transition out of the empty state.
        /// </summary>
        public Guid GetStartingState(INAttribute attribute)
        {
            var transition = GetAllTransitions(SystemStates.NONE_STATE_ID, attribute).FirstOrDefault();
            return transition?.StateTo ?? SystemStates.NONE_STATE_ID;
        }

        /// <summary>
        /// Every transition out of the state, whoever may take it. Empty when the attribute names
        /// no known state machine or the machine has no entry for the state.
        /// </summary>
        public IEnumerable<INTransition> GetAllTransitions(Guid state, INAttribute attribute)
        {
            var stateMachineId = attribute?.ParsedConfiguration()?.UserStateConfiguration?.StateMachineId;
            if (stateMachineId == null)
                return Enumerable.Empty<INTransition>();

            return GetAllTransitions(state, stateMachineId.Value);
        }

        public IEnumerable<INTransition> GetAllTransitions(Guid state, Guid stateMachineId)
        {
            var stateMachine = _stateDataLoader.GetStateMachine(stateMachineId);
            if (stateMachine?.StateTransitions == null)
                return Enumerable.Empty<INTransition>();

            return stateMachine.StateTransitions.TryGetValue(state, out var transitions) && transitions != null
                ? transitions
                : Enumerable.Empty<INTransition>();
        }

        /// <summary>
        /// Open to the person when the transition lists no org units, or when one of the listed
        /// org units (fixed, or read from the attributes) is among the person's. No person may take
        /// a restricted transition.
        /// </summary>
        public bool IsTransitionAvailable(INTransition transition, IReadOnlyDictionary<string, DValue> attributes, INPerson person)
        {
            if (IsOpenToEveryone(transition))
                return true;
            if (person == null)
                return false;

            var permissions = new AttributePermissionInfo(transition.AvailableForPositionsSource);
            return permissions.ExtractAllOrgUnits(attributes).Intersect(person.AllOrgUnits).Any();
        }

        /// <summary>
        /// Whether the holder of the position may move the attribute from oldState to newState:
        /// some transition between them must be open to everyone or list that position.
        /// </summary>
        public bool IsTransitionAvailable(INAttribute attribute, Guid oldState, Guid newState, int position, IReadOnlyDictionary<string, DValue> attributes)
        {
            return GetAllTransitions(oldState, attribute)
                .Where(x => x.StateTo == newState)
                .Any(x => IsOpenToEveryone(x) || new AttributePermissionInfo(x.AvailableForPositionsSource).ExtractAllOrgUnits(attributes).Contains(position));
        }

        private static bool IsOpenToEveryone(INTransition transition)
        {
            return transition.AvailableForPositionsSource == null || transition.AvailableForPositionsSource.Length == 0;
        }

        private static Guid GetCurrentState(INAttribute attribute, IReadOnlyDictionary<string, DValue> attributes)
        {
            if (attributes != null && attributes.TryGetValue(attribute.Name, out var value) && value?.GuidValue != null)
                return value.GuidValue.Value;

            return SystemStates.NONE_STATE_ID;
        }
    }
}
