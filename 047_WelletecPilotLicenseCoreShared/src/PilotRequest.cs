/*
 * Describes what a client asks for: products, a number of months and a trial flag, serialized as
 * the request element of the pilot-license document. It mirrors PilotLicense with a month count in
 * place of an expiry date, and compares the trial flag, the months, then the products in array
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Welletec.Pilot.LicenseCoreShared
{
    public class PilotRequest
    {
        [XmlArray(ElementName = "products")]
        [XmlArrayItem("product")]
        public Product[] Products;

        [XmlElement(ElementName = "validity")]
        public int RequestedMonths;

        [XmlAttribute(AttributeName = "trial")]
        public bool IsTrial;

        public PilotRequest()
        {
            Products = new Product[0];
            IsTrial = true;
            // A new request is a two-month trial with no products until the serializer overwrites
            // these from XML.
            RequestedMonths = 2;
        }

        public PilotRequest(IEnumerable<Product> products, int months, bool isTrial)
        {
            // null becomes an empty array; any other sequence is copied into a new one.
            Products = products != null? products.ToArray() : new Product[0];
            IsTrial = isTrial;
            RequestedMonths = months;
        }

        /// <summary>
        /// Get product information by license code
        /// </summary>
        /// <param name="licenseCode">Product license code</param>
        public Product GetProduct(int licenseCode)
        {
            return Products.FirstOrDefault(p => p.LicenseCode == licenseCode);
        }

        public override string ToString()
        {
            return string.Format("Pilot Request: Month requested: {0}, Licenses: {1}", 
                RequestedMonths, Products);
        }

        public override bool Equals(object obj)
        {
            var other = obj as PilotRequest;
            if (other == null)
                return false;

            // Cheap scalar checks run before the product comparison.
            if (IsTrial != other.IsTrial || RequestedMonths != other.RequestedMonths)
                return false;

            if (ReferenceEquals(Products, other.Products))
                return true;

            if (Products == null)
                return false;

            return Products.SequenceEqual(other.Products);
        }

        public override int GetHashCode()
        {
            var result = IsTrial ? 37 : 19;
            // A month count of zero makes the running product zero, so every such request hashes
            // to 0 whatever its products.
            result *= RequestedMonths;
            return Products.Aggregate(result, (current, product) => current * product.GetHashCode());
        }
    }
}
