/*
 * Payload for attribute changes: DAttributeChangingAdditional holds an array of
 * AttributeChangeData, each giving an attribute name and its old and new values as strings.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DAttributeChangingAdditional
    {
        [ProtoMember(1)] public AttributeChangeData[] AttributesChangeData { get; set; }
    }

    [ProtoContract]
    public class AttributeChangeData
    {
        [ProtoMember(1)] public string Name { get; set; }
        [ProtoMember(2)] public string OldValue { get; set; }
        [ProtoMember(3)] public string NewValue { get; set; }
    }
}
