/*
 * Reads and sets a named database's state, with optional notification and a reason, advances it
 * through a state machine, and hands back a read-only value with its reason.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IDatabaseStateProvider
    {
        IDatabaseStateValueReadOnly GetDatabaseState(string databaseName);
        void SetDatabaseState(string databaseName, DatabaseState state, bool notify = true, string reason = null);
        void MoveThroughStateMachine(string databaseName);
    }

    public interface IDatabaseStateValueReadOnly
    {
        DatabaseState Value { get; }
        string Reason { get; }
    }
}
