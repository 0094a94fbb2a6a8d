/*
 * Start request for a file archive check on one database, with two bool flags, ValidateChecksum
 * and ValidateUnlinkedFiles, at tags 2 and 3. Its response has no fields.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveCheckStartRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public bool ValidateChecksum { get; set; }

        [ProtoMember(3)]
        public bool ValidateUnlinkedFiles { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveCheckStartResponse
    {
    }
}
