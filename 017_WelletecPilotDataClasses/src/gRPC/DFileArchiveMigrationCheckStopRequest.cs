/*
 * Stop request for the file migration check, carrying only the database, with a fieldless
 * response.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileMigrationCheckStopRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
    }

    [ProtoContract]
    public sealed class DFileMigrationCheckStopResponse
    {
    }
}
