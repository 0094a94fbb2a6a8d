using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// The local table forms the cycle Stopped → Initializing → Loaded → Launched → Loaded. Unknown and
    /// the blocking states lead to Stopped, but OfflineMaintenance (updated, being loaded) and Indexing
    /// lead to Launched, and Broken leads nowhere.
    /// </summary>
    public class DatabaseStateMachine : IDatabaseStateMachine
    {
        private readonly IReadOnlyDictionary<DatabaseState, DatabaseState> _localStateTransitions = new Dictionary<DatabaseState, DatabaseState>
        {
            {DatabaseState.Unknown, DatabaseState.Stopped},
            {DatabaseState.Launched, DatabaseState.Loaded },
            {DatabaseState.NodeBlocked, DatabaseState.Stopped },
            {DatabaseState.RunningCommand, DatabaseState.Stopped },
            {DatabaseState.Updating, DatabaseState.Stopped },
            {DatabaseState.Stopped, DatabaseState.Initializing },
            {DatabaseState.Loaded, DatabaseState.Launched },
            {DatabaseState.Initializing, DatabaseState.Loaded },
            {DatabaseState.OfflineMaintenance, DatabaseState.Launched },
            {DatabaseState.Indexing, DatabaseState.Launched }
        };

        /// <summary>
        /// These states can be entered from any state, and while one holds, MoveThroughStateMachine
        /// does not advance.
        /// </summary>
        public static readonly IReadOnlyList<DatabaseState> BlockingStates = new List<DatabaseState>
        {
            DatabaseState.RunningCommand, DatabaseState.NodeBlocked, DatabaseState.Updating, DatabaseState.OfflineMaintenance, DatabaseState.Broken, DatabaseState.Indexing
        };

        /// <summary>
        /// Only these states are shared across cluster nodes; every other state stays local.
        /// </summary>
        private readonly IReadOnlyList<DatabaseState> GlobalStates = new List<DatabaseState>
        {
            DatabaseState.Launched, DatabaseState.NodeBlocked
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
        /// A cluster-wide NodeBlocked overrides a local Initializing, Loaded or Launched. Every other pair
        /// keeps the local state, e.g. local Stopped with global NodeBlocked stays Stopped.
        /// </summary>
        public DatabaseState GetNextLocalState(DatabaseState currentLocalState, DatabaseState currentGlobalState)
        {
            if (currentGlobalState == DatabaseState.NodeBlocked 
                && (currentLocalState == DatabaseState.Loaded || currentLocalState == DatabaseState.Initializing || currentLocalState == DatabaseState.Launched ))
                return DatabaseState.NodeBlocked;
            return currentLocalState;
        }
    }
}
