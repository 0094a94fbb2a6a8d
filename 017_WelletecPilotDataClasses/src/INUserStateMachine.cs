/*
 * Titled state machine mapping each state id, through an ordered dictionary, to its transitions;
 * Clone gives an MUserStateMachine.
 */
using Welletec.Pilot.DataClasses.Utils;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INUserStateMachine : IClonableTo<MUserStateMachine>
    {
        Guid Id { get; }

        string Title { get; }

        IReadOnlyOrderedDictionary<Guid, IEnumerable<INTransition>> StateTransitions { get; }
    }
}
