/*
 * Holds one license record, with its id, organization, non-commercial flag, product name and
 * either an issued license or a request, and round-trips it through XML. The XML root element is
 * named after the product string. ToXml writes with the root named after _product through the
 * UTF-8 indented writer from LicenseTools. FromXml reads with a root name the caller supplies and
 * stores that name back into Product, so both sides must use the same name. Equality and hashing
 * cover the flag, request, product, id, organization and license, but not FileName.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using static System.Enum;

namespace Welletec.Pilot.LicenseCoreShared
{
    /// <summary>
    /// Содержит информацию о лицензии.
    /// </summary>
    public class LicenseData
    {
        [XmlElement(ElementName = "license-id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Nullable, so in Equals a null value is not equal to false, while two nulls are equal.
        /// </summary>
        [XmlElement("non-commercial")]
        public bool? NonCommercialUsage;
        
        [XmlElement(ElementName = "organization")]
        public OrganizationInfo OrganizationInfo { get; set; }

        [XmlElement(ElementName = "license")]
        public License License { get; set; }

        [XmlElement(ElementName = "request")]
        public Request Request;

        /// <summary>
        /// Product and FileName carry no XmlElement attribute, so XmlSerializer writes them under
        /// their own member names.
        /// </summary>
        private string _product;
        public string Product
        {
            get => _product;
            set => _product = value;
        }

        public string FileName { get; set; }

        public LicenseData()
        {
        }

        /// <summary>
        /// Builds an issued-license record: Request is cleared so only License is set, and a null
        /// product falls back to "pilot-license".
        /// </summary>
        public LicenseData(Guid licenseId, OrganizationInfo info, License lic, bool nonCommercialUsage, string product = null, string fileName = null)
        {
            _product = product ?? "pilot-license";
            Id = licenseId;
            OrganizationInfo = info;
            License = lic;
            Request = null;
            NonCommercialUsage = nonCommercialUsage;
            FileName = fileName;
        }

        /// <summary>
        /// Builds a request record: License is cleared, the product is fixed to "pilot-license" and
        /// FileName stays null.
        /// </summary>
        public LicenseData(Guid licenseId, OrganizationInfo info, Request req, bool nonCommercialUsage)
        {
            Id = licenseId;
            OrganizationInfo = info;
            License = null;
            Request = req;
            NonCommercialUsage = nonCommercialUsage;
            _product = "pilot-license";
        }

        public override string ToString()
        {
            return string.Format("LicenseData[{0}, {1}, {2}, {3}]", Id, OrganizationInfo, License, Request);
        }

        public void ToXml(Stream stream)
        {
            // The root element takes the product name, for example <pilot-license> for records
            // built by either constructor.
            var serializer = new XmlSerializer(typeof (LicenseData), new XmlRootAttribute(_product));
            var writer = LicenseTools.GetXmlWriter(stream);
            serializer.Serialize(writer, this);
        }

        public static LicenseData FromXml(Stream stream, string product)
        {
            var serializer = new XmlSerializer(typeof (LicenseData), new XmlRootAttribute(product));
            var licenseData = (LicenseData) serializer.Deserialize(stream);
            // Any Product value read from the XML is overwritten with the root name used to read
            // it.
            licenseData.Product = product;
            return licenseData;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((LicenseData) obj);
        }

        protected bool Equals(LicenseData other)
        {
            // Request and License go through the static object.Equals, so null on either side is
            // handled. OrganizationInfo is a struct, so it is compared field by field.
            return NonCommercialUsage == other.NonCommercialUsage && Equals(Request, other.Request) && _product == other._product && Id.Equals(other.Id) && OrganizationInfo.Equals(other.OrganizationInfo) && Equals(License, other.License);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null NonCommercialUsage hashes to 0. Each step multiplies by 397 and XORs in
                // the next field, and unchecked lets overflow wrap instead of throwing.
                var hashCode = NonCommercialUsage.GetHashCode();
                hashCode = (hashCode*397) ^ (Request != null ? Request.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (_product != null ? _product.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Id.GetHashCode();
                hashCode = (hashCode*397) ^ OrganizationInfo.GetHashCode();
                hashCode = (hashCode*397) ^ (License != null ? License.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
