/*
 * Request naming a database through DDatabaseRequest, together with a 64-bit LocalVersion number
 * at tag 2.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DDatabaseMetadataRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public long LocalVersion { get; set; }
    }
}
