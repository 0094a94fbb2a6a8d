/*
 * Stop request for file archive migration, holding only the database at tag 1, plus a fieldless
 * response.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveMigrationStopRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveMigrationStopResponse
    {
    }
}
