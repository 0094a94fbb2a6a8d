/*
 * Metadata update request carrying a database, a DMetadata and a 64-bit ExpectedVersion. Its
 * response returns a 64-bit Version at tag 1.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DMetadataUpdateRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
        
        [ProtoMember(2)]
        public DMetadata Metadata { get; set; }

        [ProtoMember(3)]
        public long ExpectedVersion { get; set; }
    }

    [ProtoContract]
    public sealed class DMetadataUpdateResponse
    {
        [ProtoMember(1)]
        public long Version { get; set; }
    }
}
