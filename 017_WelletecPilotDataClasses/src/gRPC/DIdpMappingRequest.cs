/*
 * A fieldless request, and a response carrying one IdpImportMappings object at protobuf tag 1.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DIdpImportMappingsRequest
    {
    }

    [ProtoContract]
    public sealed class DIdpImportMappingsResponse
    {
        [ProtoMember(1)]
        public IdpImportMappings Mappings { get; set; }
    }
}
