using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Points a type, by its position in DMetadata.Types, at a text in DMetadataCache.TypeConfigurations.
    /// </summary>
    [ProtoContract]
    public sealed class TypeConfigurationUsage
    {
        [ProtoMember(1)]
        public int TypeIndex { get; set; }

        [ProtoMember(2)]
        public int ConfigurationIndex { get; set; }
    }
}
