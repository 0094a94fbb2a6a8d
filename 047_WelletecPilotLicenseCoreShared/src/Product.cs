/*
 * One licensed product, serialized as the XML attributes id, name and workplaces. Equality and
 * hashing use all three values.
 */
using System.Xml.Serialization;

namespace Welletec.Pilot.LicenseCoreShared
{
    public class Product
    {
        [XmlAttribute(AttributeName = "id")]
        public int LicenseCode { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string ProductName { get; set; }

        [XmlAttribute(AttributeName = "workplaces")]
        public int Workplaces { get; set; }

        public Product()
        {
        }

        /// <summary>
        /// The name is looked up by code, and licenseCount is stored as the number of workplaces.
        /// </summary>
        public Product(int licenseCode, int licenseCount)
        {
            LicenseCode = licenseCode;
            Workplaces = licenseCount;
            ProductName = LicenseProducts.GetProductName(licenseCode);
        }

        public override string ToString()
        {
            return $"{ProductName} [code:{LicenseCode}, wp:{Workplaces}]";
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            return obj.GetType() == GetType() && Equals((Product) obj);
        }

        protected bool Equals(Product other)
        {
            // ProductName is compared too, so products that match in code and workplaces but
            // differ in name are unequal.
            return LicenseCode == other.LicenseCode && ProductName == other.ProductName && Workplaces == other.Workplaces;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // For example, code 90, a null name and 2 workplaces give 90*397 = 35730, then
                // 35730*397 = 14184810, XOR 2 = 14184808.
                var hashCode = LicenseCode;
                hashCode = (hashCode*397) ^ (ProductName != null ? ProductName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Workplaces;
                return hashCode;
            }
        }
    }
}
