/*
 * Request naming a database and a DMetadata object, answered by a response with one
 * DImportConfiguration at tag 1.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DImportConfigurationRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public DMetadata Metadata { get; set; }
    }

    [ProtoContract]
    public sealed class DImportConfigurationResponse
    {
        [ProtoMember(1)]
        public DImportConfiguration Configuration { get; set; }
    }
}
