using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Points an attribute, by the positions of its type and of itself in that type, at a text in DMetadataCache.AttributeConfigurations.
    /// </summary>
    [ProtoContract]
    public sealed class AttributeConfigurationUsage
    {
        [ProtoMember(1)]
        public int TypeIndex { get; set; }

        [ProtoMember(2)]
        public int AttributeIndex { get; set; }

        [ProtoMember(3)]
        public int ConfigurationIndex { get; set; }
    }
}
