/*
 * Evaluates user-state transitions for an attribute, given the object's attribute dictionary and a
 * person. It lists the transitions from the current or a given state, returns the starting state
 * Guid, and checks a single transition.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface ITransitionManager
    {
        IEnumerable<ITransition> GetAvailableTransitions(IAttribute attribute, IDictionary<string, object> attributes, IPerson person);
        IEnumerable<ITransition> GetAvailableTransitionsForState(IAttribute attribute, Guid state, IDictionary<string, object> attributes, IPerson person);
        Guid GetStartingState(IAttribute attribute);
        bool IsTransitionAvailable(ITransition transition, IDictionary<string, object> attributes, IPerson person);
    }
}
