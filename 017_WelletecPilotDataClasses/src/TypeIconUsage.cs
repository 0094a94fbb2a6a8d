using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Points a type, by its position in DMetadata.Types, at an icon in DMetadataCache.Icons.
    /// </summary>
    [ProtoContract]
    public sealed class TypeIconUsage
    {
        [ProtoMember(1)]
        public int TypeIndex { get; set; }

        [ProtoMember(2)]
        public int IconIndex { get; set; }
    }
}
