/*
 * Holds the outcome of applying a changeset and attaches a change processor to a database's Redis
 * changeset stream. The subscriber registers itself on the stream when it is constructed. It
 * passes each delivered DChangesetData to the base class's Change, and Dispose detaches it from
 * the stream.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.Transport;
using log4net;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public class DatabaseChangeResult
    {
        public INChangeset Changeset { get; }
        public IEnumerable<INChange> Changes { get; }
        public IEnumerable<DChange> MergedChanges { get; }
        public IEnumerable<Guid> FileBodiesToDelete { get; }
        public IEnumerable<SnapshotsDeletionResult> SnapshotsDeletionResults { get; }

        public DatabaseChangeResult(DChangeset changeset, IEnumerable<INChange> changes, IEnumerable<DChange> mergedChanges,
            IEnumerable<Guid> fileBodiesToDelete, IEnumerable<SnapshotsDeletionResult> snapshotsDeletionResults = null)
        {
            Changeset = changeset;
            Changes = changes;
            MergedChanges = mergedChanges;
            FileBodiesToDelete = fileBodiesToDelete;
            // A null argument becomes an empty sequence, so readers can enumerate the snapshot
            // results without a null check.
            SnapshotsDeletionResults = snapshotsDeletionResults ?? Enumerable.Empty<SnapshotsDeletionResult>();
        }
    }

    class ChangeProcessorSubscriber : ChangeProcessorBase, IRedisStreamListener<DChangesetData>
    {
        private readonly IRedisStream<DChangesetData> _stream;

        public ChangeProcessorSubscriber(IDatabase database, IDatabaseLogic databaseLogic,
            IRedisNotifications notifications, IRulesCollection rules)
            : base(database, databaseLogic, notifications, notifications, rules, notifications)
        {
            // _database is set by the base constructor. Its RedisConnection must be non-null here,
            // or this call throws a NullReferenceException.
            _stream = _database.RedisConnection.GetChangesetStream();
            _stream.Subscribe(this);
        }

        /// <summary>
        /// This only unsubscribes from the stream. ChangesetProcessorManager calls it before
        /// removing the subscriber from its map.
        /// </summary>
        public void Dispose()
        {
            _stream.UnSubscribe(this);
        }

        public void Notify(DChangesetData changesetData)
        {
            Change(changesetData);
        }
    }
}
