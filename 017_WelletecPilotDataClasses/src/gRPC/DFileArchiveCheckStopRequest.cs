/*
 * Stop request carrying only the database at tag 1, paired with an empty response contract.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveCheckStopRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveCheckStopResponse
    {
    }
}
