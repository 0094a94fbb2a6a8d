/*
 * Declares lookups returning an INUserStateMachine by Guid, and an INUserState by Guid or name.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IStateDataLoader
    {
        INUserStateMachine GetStateMachine(Guid id);
        INUserState GetUserState(Guid id);
        INUserState GetUserState(string stateName);
    }
}
