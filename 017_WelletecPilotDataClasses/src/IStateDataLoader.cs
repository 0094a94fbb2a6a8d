/*
 * Looks up state machines by guid and user states by guid or by name.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface IStateDataLoader
    {
        INUserStateMachine GetStateMachine(Guid id);

        INUserState GetUserState(Guid id);

        INUserState GetUserState(string stateName);
    }
}
