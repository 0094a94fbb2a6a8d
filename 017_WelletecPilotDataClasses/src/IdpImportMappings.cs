/*
 * Carries four string settings that can be written with protobuf-net and with XmlSerializer, where
 * each becomes an XML attribute rather than a child element.
 */
using System.Xml.Serialization;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class IdpImportMappings
    {
        [ProtoMember(1)]
        [XmlAttribute]
        public string Login { get; set; } = string.Empty;

        [ProtoMember(2)]
        [XmlAttribute]
        public string DisplayName { get; set; } = string.Empty;

        [ProtoMember(3)]
        [XmlAttribute]
        public string Phone { get; set; } = string.Empty;

        [ProtoMember(4)]
        [XmlAttribute]
        public string ServiceInfo { get; set; } = string.Empty;
    }
}
