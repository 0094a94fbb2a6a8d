/*
 * Start and stop contracts for file archive cleanup. Start names a database and a TargetFolder
 * string, stop names only the database, and neither response carries any field.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveCleanupStartRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public string TargetFolder { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveCleanupStartResponse
    {
    }

    [ProtoContract]
    public sealed class DFileArchiveCleanupStopRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveCleanupStopResponse
    {
    }
}
