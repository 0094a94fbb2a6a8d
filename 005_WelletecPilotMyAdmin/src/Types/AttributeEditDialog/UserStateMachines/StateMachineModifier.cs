/*
 * Edits the state machines stored in the database metadata. Create and Edit hand out a builder
 * bound to one machine object, and the builder's methods only queue changes; nothing touches the
 * metadata or that machine until Apply. Apply fetches fresh metadata, plays the queue on a clone,
 * inserts or replaces that clone by id, and writes the whole metadata back synchronously. Delete
 * removes a machine by id and writes the metadata the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Utils;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    /// <summary>
    /// The state machines of an opened database, kept in its metadata (StateMachines): a builder
    /// gathers the changes of one machine, and Apply makes them on the machine it was given and
    /// writes that machine into the database's metadata (the server refuses a second machine of a
    /// taken title).
    /// </summary>
    internal class StateMachineModifier : IStateMachineModifier
    {
        private readonly IDatabaseContext _databaseContext;

        public StateMachineModifier(IDatabaseContext databaseContext)
        {
            _databaseContext = databaseContext;
        }

        public IStateMachineBuilder Create(out MUserStateMachine newStateMachine)
        {
            // The new machine lives only in memory until Apply is called on the returned builder;
            // since it is not yet in the metadata, Apply adds it instead of replacing one.
            newStateMachine = new MUserStateMachine { Id = Guid.NewGuid(), Title = string.Empty };
            return new StateMachineBuilder(_databaseContext, newStateMachine);
        }

        public IStateMachineBuilder Edit(MUserStateMachine stateMachine)
        {
            return new StateMachineBuilder(_databaseContext, stateMachine);
        }

        public void Delete(MUserStateMachine stateMachine)
        {
            var metadata = _databaseContext.GetMetadata();
            // Nothing is written when the metadata holds no machine with this id.
            if (metadata.StateMachines.RemoveAll(x => x.Id == stateMachine.Id) > 0)
                Update(_databaseContext, metadata);
        }

        private class StateMachineBuilder : IStateMachineBuilder
        {
            private readonly IDatabaseContext _databaseContext;
            private readonly MUserStateMachine _stateMachine;
            /// <summary>
            /// Changes run in the order they were queued, first on a clone and then again on the
            /// held machine, so each one must give the same result when played twice.
            /// </summary>
            private readonly List<Action<MUserStateMachine>> _changes = new List<Action<MUserStateMachine>>();

            public StateMachineBuilder(IDatabaseContext databaseContext, MUserStateMachine stateMachine)
            {
                _databaseContext = databaseContext;
                _stateMachine = stateMachine;
            }

            public IStateMachineBuilder AddStates(IEnumerable<MUserState> states)
            {
                // The ids are captured now, so later changes to the passed sequence do not affect
                // the queued change.
                var ids = states.Select(x => x.Id).ToList();
                _changes.Add(x =>
                {
                    // States already in the machine keep their transitions; new ones get an empty
                    // array.
                    foreach (var id in ids.Where(id => !x.StateTransitions.ContainsKey(id)))
                        x.StateTransitions.Add(id, Array.Empty<MTransition>());
                });
                return this;
            }

            public IStateMachineBuilder RemoveStates(IEnumerable<MUserState> states)
            {
                var ids = new HashSet<Guid>(states.Select(x => x.Id));
                _changes.Add(x =>
                {
                    foreach (var id in ids)
                        x.StateTransitions.Remove(id);
                    // The transitions into a removed state go with it.
                    foreach (var id in x.StateTransitions.Keys.ToList())
                    {
                        var transitions = x.StateTransitions[id];
                        // Only the lists that point into a removed state are rebuilt: with B
                        // removed, A's transitions to [B, C] become [C]. Null lists are left as
                        // they are.
                        if (transitions != null && transitions.Any(t => ids.Contains(t.StateTo)))
                            x.StateTransitions[id] = transitions.Where(t => !ids.Contains(t.StateTo)).ToArray();
                    }
                });
                return this;
            }

            public IStateMachineBuilder MoveState(int fromIndex, int toIndex)
            {
                _changes.Add(x =>
                {
                    var keys = x.StateTransitions.Keys.ToList();
                    var key = keys[fromIndex];
                    keys.RemoveAt(fromIndex);
                    // With keys [A, B, C], moving 0 to 2 takes A out to give [B, C], then inserts
                    // it at 2 to give [B, C, A]. The indexes are positions in the machine's state
                    // order at the time Apply runs.
                    keys.Insert(toIndex, key);
                    // The order is set by building a new collection and adding the keys in their
                    // new order.
                    var moved = new StateTransitionsCollection();
                    foreach (var id in keys)
                        moved.Add(id, x.StateTransitions[id]);
                    x.StateTransitions = moved;
                });
                return this;
            }

            public IStateMachineBuilder Rename(string newTitle)
            {
                _changes.Add(x => x.Title = newTitle);
                return this;
            }

            public IStateMachineBuilder SetTransitions(Guid stateId, MTransition[] transitions)
            {
                // Replaces the whole list for the state and adds the key if it is absent.
                _changes.Add(x => x.StateTransitions[stateId] = transitions);
                return this;
            }

            public IEnumerable<INTransition> GetStateTransitions(Guid stateId)
            {
                // Reads the held machine, so transitions that are queued but not yet applied are
                // not seen. A missing state or a null list gives an empty sequence.
                return _stateMachine.StateTransitions.TryGetValue(stateId, out var transitions) && transitions != null
                    ? transitions
                    : Enumerable.Empty<INTransition>();
            }

            public void Apply()
            {
                var metadata = _databaseContext.GetMetadata();
                // Working on a clone leaves the held machine and this builder's queue untouched if
                // the write throws, so a later Apply replays the same changes along with any new
                // ones.
                var changed = _stateMachine.Clone();
                foreach (var change in _changes)
                    change(changed);

                // Matching by id decides between insert and replace; a newly created machine is
                // appended.
                var index = metadata.StateMachines.FindIndex(x => x.Id == changed.Id);
                if (index < 0)
                    metadata.StateMachines.Add(changed);
                else
                    metadata.StateMachines[index] = changed;
                Update(_databaseContext, metadata);

                // The machine the caller holds follows only once the server took the change.
                foreach (var change in _changes)
                    change(_stateMachine);
                // Clearing the queue after success keeps a second Apply from replaying changes
                // that were already written.
                _changes.Clear();
            }
        }

        private static void Update(IDatabaseContext databaseContext, DMetadata metadata)
        {
            // Blocks until the server has taken the metadata. GetAwaiter().GetResult() rethrows
            // the original exception rather than an AggregateException, and that exception is what
            // callers catch and show.
            databaseContext.ServerAdminAsyncApi.UpdateMetadataAsync(databaseContext.DatabaseName, metadata).GetAwaiter().GetResult();
        }
    }
}
