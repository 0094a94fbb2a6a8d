/*
 * Describes a license request, with its products, the number of months of validity and the trial
 * and temporary flags, serialized inside the "request" element of LicenseData. GetProduct finds a
 * product by code. Equality checks IsTrial, RequestedMonths and the products in order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Welletec.Pilot.LicenseCoreShared
{
    public class Request
    {
        [XmlArray(ElementName = "products"), XmlArrayItem("product")]
        public Product[] Products;

        [XmlElement(ElementName = "validity")]
        public int RequestedMonths;

        [XmlAttribute(AttributeName = "trial")]
        public bool IsTrial;

        [XmlAttribute(AttributeName = "temporary")]
        public bool IsTemporary;

        /// <summary>
        /// XmlSerializer starts from these defaults: no products, trial, 2 months. Elements and
        /// attributes present in the XML then overwrite them.
        /// </summary>
        public Request()
        {
            Products = new Product[] {};
            IsTrial = true;
            RequestedMonths = 2;
        }

        public Request(IEnumerable<Product> products, int months, bool isTrial, bool isTemporary)
        {
            // A null product sequence becomes an empty array.
            Products = products != null ? products.ToArray() : new Product[] {};
            IsTrial = isTrial;
            IsTemporary = isTemporary;
            RequestedMonths = months;
        }

        public Product GetProduct(int licenseCode)
        {
            // Returns the first product with that code, or null if there is none.
            return Products.FirstOrDefault(p => p.LicenseCode == licenseCode);
        }

        public override string ToString()
        {
            return string.Format("Pilot Request: Month requested: {0}, Licenses: {1}", RequestedMonths, Products);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Request;
            if (other == null)
                return false;

            if (IsTrial != other.IsTrial || RequestedMonths != other.RequestedMonths)
                return false;

            // True when both arrays are the same instance, or when they hold equal products in the
            // same order.
            return ReferenceEquals(Products, other.Products) || (Products != null && Products.SequenceEqual(other.Products));
        }

        public override int GetHashCode()
        {
            // Starts at 37 for trial and 19 otherwise, times the months, then multiplies by each
            // product hash. For example, a trial request for 2 months with no products hashes to
            // 74.
            var hash = IsTrial ? 37 : 19;
            hash *= RequestedMonths;
            return Products.Aggregate(hash, (current, product) => unchecked(current * product.GetHashCode()));
        }
    }
}
