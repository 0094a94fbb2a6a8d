using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public class DatabaseStateMachine : IDatabaseStateMachine
    {
        /// <summary>
        /// Each state has exactly one next local state. A state missing from this table makes
        /// GetNextLocalState throw.
        /// </summary>
        private readonly IReadOnlyDictionary<DatabaseState, DatabaseState> _localStateTransitions =
            new Dictionary<DatabaseState, DatabaseState>
            {

                // From stopped state, we go to starting
                {DatabaseState.Stopped, DatabaseState.Starting},
                    
                // From started state, we go into alive
                {DatabaseState.Started, DatabaseState.Alive},
                    
                // From restarting state, we go into alive
                {DatabaseState.Restarting, DatabaseState.Alive},
                    
                // From upgrading state, we go into alive
                {DatabaseState.Upgrading, DatabaseState.Alive},
                    
                // From error state, we got to alive
                {DatabaseState.Error, DatabaseState.Alive},
                    
                // From alive we go to stopping
                {DatabaseState.Alive, DatabaseState.Stopping},
                    
                // From starting, we go to started
                {DatabaseState.Starting, DatabaseState.Started},
                    
                // From stopping, we go to starting
                {DatabaseState.Stopping, DatabaseState.Starting},
            };

        public DatabaseState GetNextLocalState(DatabaseState currentState)
        {
            if (_localStateTransitions.TryGetValue(currentState, out var state))
            {
                return state;
            }

            throw new System.ArgumentOutOfRangeException("Unsupported database state transition");
        }

        /// <summary>
        /// Only Stopped and Upgrading are shared as cluster-wide states. Every other state stays
        /// local to this node.
        /// </summary>
        private readonly IReadOnlyList<DatabaseState> GlobalStates = new List<DatabaseState>
        {
            DatabaseState.Stopped, DatabaseState.Upgrading
        };

        public DatabaseState? GetNextGlobalState(DatabaseState newState)
        {
            if (GlobalStates.Contains(newState))
                return newState;

            return null;
        }

        /// <summary>
        /// While the cluster is upgrading, a node that is starting, stopping or stopped is pulled
        /// into Upgrading. Any other local state, for example Alive, is kept.
        /// </summary>
        public DatabaseState GetNextLocalState(DatabaseState currentLocalState, DatabaseState currentGlobalState)
        {
            if (currentGlobalState == DatabaseState.Upgrading)
            {
                if (currentLocalState == DatabaseState.Starting ||
                    currentLocalState == DatabaseState.Stopping ||
                    currentLocalState == DatabaseState.Stopped)
                    return DatabaseState.Upgrading;
            }

            return currentLocalState;
        }

        /// <summary>
        /// A database in one of these states is not advanced by MoveThroughStateMachine. A direct
        /// set to one of them is allowed from any state.
        /// </summary>
        public static readonly IReadOnlyList<DatabaseState> BlockingStates = new List<DatabaseState>
        {
            DatabaseState.Restarting,
            DatabaseState.Upgrading,
            DatabaseState.Error
        };
    }
}
