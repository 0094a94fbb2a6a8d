/*
 * Builds lookup tables over a metadata snapshot once, at construction: types by id, user states by
 * name and by id, and state machines by id. The tables are exposed read-only and never rebuilt, so
 * newer metadata needs a new instance; Version and Source read straight from the wrapped snapshot.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository.Data
{
    class CachedMetadata
    {
        private readonly Dictionary<int, INType> _types = new Dictionary<int, INType>( );

        /// <summary>
        /// Names compare case-insensitively, so names differing only in case share one key; when
        /// two states collide, the later one in UserStates replaces the earlier.
        /// </summary>
        private readonly Dictionary<string, INUserState> _states = new Dictionary<string, INUserState>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Guid, INUserState> _statesById = new Dictionary<Guid, INUserState>();
        private readonly Dictionary<Guid, INUserStateMachine> _stateMachines = new Dictionary<Guid, INUserStateMachine>();
        
        private INMetadata _metadata;

        public CachedMetadata(INMetadata metadata)
        {
            _metadata = metadata;
            foreach (var type in metadata.Types)
            {
                // Indexer assignment instead of Add means a duplicate id keeps the last entry
                // rather than throwing.
                _types[type.Id] = type;
            }
            foreach (var state in metadata.UserStates)
            {
                _states[state.Name] = state;
                _statesById[state.Id] = state;
            }
            foreach (var sm in metadata.StateMachines)
            {
                _stateMachines[sm.Id] = sm;
            }
        }

        public long Version
        {
            get { return _metadata.Version; }
        }

        public INMetadata Source
        {
            get { return _metadata; }
        }

        public IReadOnlyDictionary<int, INType> Types
        {
            get { return _types; }
        }

        public IReadOnlyDictionary<string, INUserState> States
        {
            get { return _states; }
        }

        public IReadOnlyDictionary<Guid, INUserState> StatesById
        {
            get { return _statesById; }
        }

        public IReadOnlyDictionary<Guid, INUserStateMachine> StateMachines
        {
            get { return _stateMachines; }
        }
    }
}
