/*
 * Holds a granted license as a product list, an expiry date and a trial flag, in the shape
 * XmlSerializer reads and writes as the license element of the pilot-license document. Both
 * constructors leave Products non-null, and GetProduct and GetHashCode walk it directly. Equality
 * compares the trial flag, then the date, then the products in array order, so the same products
 * listed in another order make two licenses unequal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Welletec.Pilot.LicenseCoreShared
{
    /// <summary>
    /// Serializable Pilot License object
    /// </summary>
    public class PilotLicense
    {
        /// <summary>
        /// Written as a products element holding one product element per entry; array order is kept
        /// and matters to Equals.
        /// </summary>
        [XmlArrayItem("product")]
        [XmlArray(ElementName = "products")]
        public Product[] Products;

        [XmlElement(ElementName = "validity")]
        public DateTime ValidTo;

        [XmlAttribute(AttributeName = "trial")]
        public bool IsTrial;

        /// <summary>
        /// Default constructor
        /// </summary>
        public PilotLicense()
        {
            Products = new Product[0];
            // DateTime's default value, the earliest representable date; the serializer calls this
            // constructor and then overwrites fields found in the XML.
            ValidTo = new DateTime();
            IsTrial = true;
        }

        public PilotLicense(IEnumerable<Product> products, DateTime validDate, bool isTrial)
        {
            // ToArray copies the sequence, so later changes to the caller's collection don't reach
            // the license; null becomes an empty array.
            Products = products != null ? products.ToArray() : new Product[0];
            ValidTo = validDate;
            IsTrial = isTrial;
        }

        /// <summary>
        /// Get product information by license code
        /// </summary>
        /// <param name="licenseCode">Product license code</param>
        public Product GetProduct(int licenseCode)
        {
            // First product carrying the code; when none matches, FirstOrDefault returns the
            // default value of Product.
            return Products.FirstOrDefault(p => p.LicenseCode == licenseCode);
        }

        public override string ToString()
        {
            string productInfo;
            if (Products == null)
            {
                productInfo = "No licenses";
            }
            else
            {
                var sb = new StringBuilder();
                foreach(var p in Products)
                    sb.Append(p).Append("; ");

                productInfo = sb.ToString();
            }
            return string.Format("Pilot License: Trial {0}, Valid to {1}, Licenses: {2}", 
                IsTrial, ValidTo, productInfo);
        }

        public override bool Equals(object obj)
        {
            var other = obj as PilotLicense;
            if (other == null)
                return false;

            if (IsTrial != other.IsTrial || !ValidTo.Equals(other.ValidTo))
                return false;

            // The same array instance, including both null, counts as equal products.
            if (ReferenceEquals(Products, other.Products))
                return true;

            if (Products == null)
                return false;

            return Products.SequenceEqual(other.Products);
        }

        public override int GetHashCode()
        {
            var result = IsTrial ? 37 : 19;
            result *= ValidTo.GetHashCode();
            // Folds each product hash in by multiplication, in array order; in the default
            // unchecked context overflow wraps instead of throwing. Example: a trial license
            // starts from 37 times the date hash.
            return Products.Aggregate(result, (current, product) => current * product.GetHashCode());
        }
    }
}
