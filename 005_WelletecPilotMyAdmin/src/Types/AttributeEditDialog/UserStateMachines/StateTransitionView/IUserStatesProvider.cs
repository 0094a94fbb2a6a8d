/*
 * Looks up an INUserState by Guid, enumerates the available states, and exposes a parameterless
 * void SaveTransitions.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines.StateTransitionView
{
    internal interface IUserStatesProvider
    {
        INUserState GetState(Guid id);
        IEnumerable<INUserState> GetAvailableStates();
        void SaveTransitions();
    }
}
