/*
 * State request for the file migration check. Its response reuses DFileArchiveCheckState, the type
 * that the file archive check state response also returns.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileMigrationCheckStateRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
    }

    [ProtoContract]
    public sealed class DFileMigrationCheckStateResponse
    {
        [ProtoMember(1)]
        public DFileArchiveCheckState State { get; set; }
    }
}
