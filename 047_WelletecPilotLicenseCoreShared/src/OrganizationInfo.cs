/*
 * Value type holding an organization's name, inn, address and contact string, serialized as child
 * elements of the "organization" element in LicenseData. Because it is a struct with no Equals
 * override, the Equals and GetHashCode of LicenseData compare it by field values through the
 * ValueType defaults.
 */
using System.Xml.Serialization;

namespace Welletec.Pilot.LicenseCoreShared
{
    public struct OrganizationInfo
    {
        [XmlElement(ElementName = "name")]
        public string Name;

        [XmlElement(ElementName = "inn")]
        public string Inn;

        [XmlElement(ElementName = "address")]
        public string Address;

        [XmlElement(ElementName = "contactInfo")]
        public string ContactInfo;

        public OrganizationInfo(string name, string inn, string address, string contacts)
        {
            Name = name;
            Inn = inn;
            Address = address;
            ContactInfo = contacts;
        }

        public override string ToString()
        {
            return string.Format("Organization info License: name {0}, inn {1}, address {2}, " +
                                 "contacts {3}", Name, Inn, Address, ContactInfo);
        }
    }
}
