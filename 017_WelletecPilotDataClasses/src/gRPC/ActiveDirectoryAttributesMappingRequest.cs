/*
 * Protobuf-net contracts for reading and replacing an ActiveDirectoryAttributesMapping. The update
 * request and the read response each carry the mapping at tag 1. The update response and the read
 * request have no fields.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DActiveDirectoryAttributesMappingUpdateRequest
    {
        [ProtoMember(1)]
        public ActiveDirectoryAttributesMapping Mapping { get; set; }
    }

    [ProtoContract]
    public sealed class DActiveDirectoryAttributesMappingUpdateResponse
    {
    }

    [ProtoContract]
    public sealed class DActiveDirectoryAttributesMappingRequest
    {
    }

    [ProtoContract]
    public sealed class DActiveDirectoryAttributesMappingResponse
    {
        [ProtoMember(1)]
        public ActiveDirectoryAttributesMapping Mapping { get; set; }
    }
}
