/*
 * A request naming a database, and a response returning DFileArchiveCheckState, the same state
 * type that DFileMigrationCheckStateResponse uses.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveCheckStateRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveCheckStateResponse
    {
        [ProtoMember(1)]
        public DFileArchiveCheckState State { get; set; }
    }
}
