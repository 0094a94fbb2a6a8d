/*
 * Maps each state Guid to its transitions, each of which names a target state. It also has an id
 * and a title.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IUserStateMachine
    {
        Guid Id { get; }
        string Title { get; }
        IDictionary<Guid, IEnumerable<ITransition>> StateTransitions { get; }
    }
}
