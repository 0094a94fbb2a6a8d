using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Transitions of a state attribute's state machine, and which of them a person may take.
    /// </summary>
    public interface ITransitionManager
    {
        /// <summary>
        /// Transitions out of the state the attribute holds in attributes (the empty state when it
        /// holds none) that the person may take.
        /// </summary>
        IEnumerable<INTransition> GetAvailableTransitions(INAttribute attribute, IReadOnlyDictionary<string, DValue> attributes, INPerson person);

        IEnumerable<INTransition> GetAvailableTransitionsForState(INAttribute attribute, Guid state, IReadOnlyDictionary<string, DValue> attributes, INPerson person);

        /// <summary>
        /// SystemStates.NONE_STATE_ID when the state machine gives no way out of the empty state.
        /// </summary>
        Guid GetStartingState(INAttribute attribute);

        bool IsTransitionAvailable(INTransition transition, IReadOnlyDictionary<string, DValue> attributes, INPerson person);
    }
}
