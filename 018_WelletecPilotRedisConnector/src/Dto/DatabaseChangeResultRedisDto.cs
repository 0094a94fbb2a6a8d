/*
 * Protobuf carrier for a DatabaseChangeResult. ConvertFromModel flattens the model's changeset and
 * changes into their Dto forms, and ConvertToModel rebuilds the model from them. Members 1 to 5
 * are wire numbers and must stay fixed.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using ProtoBuf;


namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class DatabaseChangeResultRedisDto
    {
        [ProtoMember(1)]
        public DChangeset Changeset { get; set; }
        [ProtoMember(2)]
        public IEnumerable<DChange> Changes { get; set; }
        [ProtoMember(3)]
        public IEnumerable<DChange> MergedChanges { get; set; }
        [ProtoMember(4)]
        public IEnumerable<System.Guid> FileBodiesToDelete { get; set; }

        [ProtoMember(5)]
        public IEnumerable<SnapshotsDeletionResult> SnapshotsDeletionResults { get; set; }

        public DatabaseChangeResult ConvertToModel()
        {
            // Each collection is copied into a List, and a null collection stays null rather than
            // becoming empty.
            return new DatabaseChangeResult(Changeset, Changes?.ToList(), MergedChanges?.ToList(), FileBodiesToDelete?.ToList(), SnapshotsDeletionResults?.ToList());
        }

        public static DatabaseChangeResultRedisDto ConvertFromModel(DatabaseChangeResult model)
        {
            // Changes is a deferred Select over the model's changes, evaluated only when
            // serialized or enumerated; model and model.Changeset must not be null.
            return new DatabaseChangeResultRedisDto()
            {
                Changeset = model.Changeset.Dto,
                Changes = model.Changes.Select(x => x.Dto),
                MergedChanges = model.MergedChanges,
                FileBodiesToDelete = model.FileBodiesToDelete,
                SnapshotsDeletionResults = model.SnapshotsDeletionResults
            };
        }
    }
}
