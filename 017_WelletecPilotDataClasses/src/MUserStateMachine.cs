using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;
using Welletec.Pilot.DataClasses.Utils;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// User state machine of the metadata: for each source state, the transitions allowed from it.
    /// Binary wire contract: the ProtoMember numbers must stay stable. The ordered transitions
    /// travel as a list of entries, rebuilt around serialization.
    /// </summary>
    [ProtoContract]
    [DebuggerDisplay("Id = {Id} Title = {Title}")]
    public class MUserStateMachine : INUserStateMachine
    {
        /// <summary>
        /// Shared placeholder for a state machine that is not found; empty Guid and no transitions.
        /// </summary>
        public static readonly INUserStateMachine Null = new MUserStateMachine { Title = string.Empty };

        private StateTransitionsCollection _stateTransitions = new StateTransitionsCollection();

        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public string Title { get; set; }

        [ProtoMember(3)]
        private List<StateTransitionsEntry> _entries;

        /// <summary>
        /// Never null: assigning null gives an empty collection.
        /// </summary>
        public StateTransitionsCollection StateTransitions
        {
            get => _stateTransitions;
            set => _stateTransitions = value ?? new StateTransitionsCollection();
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyOrderedDictionary<Guid, IEnumerable<INTransition>> INUserStateMachine.StateTransitions =>
            new TransitionsView(_stateTransitions);

        [ProtoBeforeSerialization]
        private void BeforeSerialize()
        {
            _entries = _stateTransitions
                .Select(x => new StateTransitionsEntry { StateId = x.Key, IsNull = x.Value == null, Transitions = x.Value?.ToList() })
                .ToList();
        }

        [ProtoAfterSerialization]
        private void AfterSerialize()
        {
            _entries = null;
        }

        [ProtoAfterDeserialization]
        private void AfterDeserialize()
        {
            _stateTransitions = new StateTransitionsCollection();
            if (_entries != null)
            {
                foreach (var entry in _entries)
                {
                    _stateTransitions[entry.StateId] = entry.IsNull
                        ? null
                        : entry.Transitions?.ToArray() ?? Array.Empty<MTransition>();
                }
            }
            _entries = null;
        }

        /// <summary>
        /// Deep copy: every transition is cloned; the key order is kept.
        /// </summary>
        public MUserStateMachine Clone()
        {
            var clone = new MUserStateMachine { Id = Id, Title = Title };
            foreach (var pair in _stateTransitions)
            {
                clone._stateTransitions.Add(pair.Key, pair.Value?.Select(x => x?.Clone()).ToArray());
            }
            return clone;
        }

        [ProtoContract]
        private sealed class StateTransitionsEntry
        {
            [ProtoMember(1)]
            public Guid StateId { get; set; }

            [ProtoMember(2)]
            public List<MTransition> Transitions { get; set; }

            /// <summary>
            /// An empty list and a null list look alike on the wire, so null is flagged apart.
            /// </summary>
            [ProtoMember(3)]
            public bool IsNull { get; set; }
        }

        /// <summary>
        /// Read-only view of the transitions as interfaces, over the live collection.
        /// </summary>
        private sealed class TransitionsView : IReadOnlyOrderedDictionary<Guid, IEnumerable<INTransition>>
        {
            private readonly StateTransitionsCollection _source;

            public TransitionsView(StateTransitionsCollection source)
            {
                _source = source;
            }

            public int Count => _source.Count;

            public IEnumerable<Guid> Keys => _source.Keys;

            public IEnumerable<IEnumerable<INTransition>> Values => _source.Values;

            public IEnumerable<INTransition> this[Guid key] => _source[key];

            public bool ContainsKey(Guid key) => _source.ContainsKey(key);

            public bool TryGetValue(Guid key, out IEnumerable<INTransition> value)
            {
                var found = _source.TryGetValue(key, out var transitions);
                value = transitions;
                return found;
            }

            public IEnumerator<KeyValuePair<Guid, IEnumerable<INTransition>>> GetEnumerator()
            {
                return _source.Select(x => new KeyValuePair<Guid, IEnumerable<INTransition>>(x.Key, x.Value)).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
