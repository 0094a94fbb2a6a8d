/*
 * Protobuf payload holding how many snapshots a deletion removed.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DSnapshotsDeletionAdditional
    {
        [ProtoMember(1)] public int DeletedSnapshotsCount { get; set; }
    }
}
