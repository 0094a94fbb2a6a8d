/*
 * Holds the directory attribute names read for each account. The constructor fills them from
 * DefaultADAttributesMapping, and each is written as an XML attribute, so a configuration file can
 * override any single name.
 */
using System.Xml.Serialization;

namespace Welletec.Pilot.Server.Core
{
    public class ADAttributesMapping: IADAttributesMapping
    {
        /// <summary>
        /// DisplayName starts from the FullName constant, so both default to the same attribute
        /// name. Every other property takes the constant of the same name.
        /// </summary>
        public ADAttributesMapping()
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
        public string AccountName { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string FullName { get; set; }

        [XmlAttribute]
        public string DistinguishedName { get; set; }

        [XmlAttribute]
        public string Mail { get; set; }

        [XmlAttribute]
        public string Phone { get; set; }

        [XmlAttribute]
        public string AccountControl { get; set; }
    }   
}
