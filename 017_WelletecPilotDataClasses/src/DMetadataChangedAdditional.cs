/*
 * Protobuf payload recording the login of the admin who changed metadata.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DMetadataChangedAdditional
    {
        [ProtoMember(1)] public string AdminLogin { get; set; }
    }
}
