using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// The local table forms the cycle Offline → Loading → Loaded → Online → Loaded. Unknown and
    /// the blocking states all lead to Offline.
    /// </summary>
    public class DatabaseStateMachine : IDatabaseStateMachine
    {
        private readonly IReadOnlyDictionary<DatabaseState, DatabaseState> _localStateTransitions = new Dictionary<DatabaseState, DatabaseState>
        {
            {DatabaseState.Unknown, DatabaseState.Offline},
            {DatabaseState.Online, DatabaseState.Loaded },
            {DatabaseState.NodeBlocked, DatabaseState.Offline },
            {DatabaseState.RunningCommand, DatabaseState.Offline },
            {DatabaseState.Updating, DatabaseState.Offline },
            {DatabaseState.Offline, DatabaseState.Loading },
            {DatabaseState.Loaded, DatabaseState.Online },
            {DatabaseState.Loading, DatabaseState.Loaded }
        };

        /// <summary>
        /// These states can be entered from any state, and while one holds, MoveThroughStateMachine
        /// does not advance.
        /// </summary>
        public static readonly IReadOnlyList<DatabaseState> BlockingStates = new List<DatabaseState>
        {
            DatabaseState.RunningCommand, DatabaseState.NodeBlocked, DatabaseState.Updating
        };

        /// <summary>
        /// Only these states are shared across cluster nodes; every other state stays local.
        /// </summary>
        private readonly IReadOnlyList<DatabaseState> GlobalStates = new List<DatabaseState>
        {
            DatabaseState.Online, DatabaseState.NodeBlocked
        };

        public DatabaseState GetNextLocalState(DatabaseState currentState)
        {
            if (_localStateTransitions.TryGetValue(currentState, out var next))
                return next;
            // Thrown for any state not in the table.
            throw new ArgumentOutOfRangeException("Unsupported database state transition");
        }

        /// <summary>
        /// Returns the state to publish cluster-wide, or null when newState stays local.
        /// </summary>
        public DatabaseState? GetNextGlobalState(DatabaseState newState)
        {
            if (GlobalStates.Contains(newState))
                return newState;
            return null;
        }

        /// <summary>
        /// A cluster-wide NodeBlocked overrides a local Loading, Loaded or Online. Every other pair
        /// keeps the local state, e.g. local Offline with global NodeBlocked stays Offline.
        /// </summary>
        public DatabaseState GetNextLocalState(DatabaseState currentLocalState, DatabaseState currentGlobalState)
        {
            if (currentGlobalState == DatabaseState.NodeBlocked 
                && (currentLocalState == DatabaseState.Loaded || currentLocalState == DatabaseState.Loading || currentLocalState == DatabaseState.Online ))
                return DatabaseState.NodeBlocked;
            return currentLocalState;
        }
    }
}
