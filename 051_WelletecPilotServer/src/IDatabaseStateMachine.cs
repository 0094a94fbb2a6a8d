/*
 * Declares state transitions: the next local state from the current one, or from both the local
 * and global states, and a nullable next global state.
 */
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server
{
    public interface IDatabaseStateMachine
    {
        DatabaseState GetNextLocalState(DatabaseState currentState);
        DatabaseState GetNextLocalState(DatabaseState currentLocalState, DatabaseState currentGlobalState);
        DatabaseState? GetNextGlobalState(DatabaseState newState);
    }
}
