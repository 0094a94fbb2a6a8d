/*
 * Carries the same directory attribute names and defaults as ADAttributesMapping. It is also
 * marked as a protobuf-net contract, so the same values can be stored as XML or as protobuf.
 */
using ProtoBuf;
using System.Xml.Serialization;

namespace Welletec.Pilot.Server.Core
{
    [ProtoContract]
    public class ADAttributesMappingPg : IADAttributesMapping
    {
        /// <summary>
        /// As in the XML-only mapping, DisplayName defaults to the FullName constant.
        /// </summary>
        public ADAttributesMappingPg()
        {
            AccountName = DefaultADAttributesMapping.AccountName;
            DisplayName = DefaultADAttributesMapping.FullName;
            FullName = DefaultADAttributesMapping.FullName;
            DistinguishedName = DefaultADAttributesMapping.DistinguishedName;
            Mail = DefaultADAttributesMapping.Mail;
            Phone = DefaultADAttributesMapping.Phone;
            AccountControl = DefaultADAttributesMapping.AccountControl;
        }

        [XmlAttribute]
        [ProtoMember(1)]
        public string AccountName { get; set; }

        [XmlAttribute]
        [ProtoMember(2)]
        public string DisplayName { get; set; }

        [XmlAttribute]
        [ProtoMember(3)]
        public string DistinguishedName { get; set; }

        [XmlAttribute]
        [ProtoMember(4)]
        public string Mail { get; set; }

        [XmlAttribute]
        [ProtoMember(5)]
        public string Phone { get; set; }

        [XmlAttribute]
        [ProtoMember(6)]
        public string AccountControl { get; set; }

        /// <summary>
        /// FullName uses tag 7 even though it sits among the other names. Tags, not declaration
        /// order, identify fields on the wire, so renumbering any of tags 1 to 7 breaks reading
        /// data written earlier.
        /// </summary>
        [XmlAttribute]
        [ProtoMember(7)]
        public string FullName { get; set; }
    }
}
