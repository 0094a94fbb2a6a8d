/*
 * Fluent builder in which every state, ordering, title or transition mutator returns the builder
 * itself so calls can be chained; GetStateTransitions reads the transitions of a state by Guid,
 * and Apply, which returns void, ends a chain.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    internal interface IStateMachineBuilder
    {
        IStateMachineBuilder AddStates(IEnumerable<MUserState> states);

        IStateMachineBuilder RemoveStates(IEnumerable<MUserState> states);

        IStateMachineBuilder MoveState(int fromIndex, int toIndex);

        IStateMachineBuilder Rename(string newTitle);

        IStateMachineBuilder SetTransitions(Guid stateId, MTransition[] transitions);

        IEnumerable<INTransition> GetStateTransitions(Guid stateId);

        void Apply();
    }
}
