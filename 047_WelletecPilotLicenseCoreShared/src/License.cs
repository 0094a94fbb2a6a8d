/*
 * Holds a license's product list, expiry and trial and temporary flags in a shape XmlSerializer
 * maps to a "products" element of "product" items, a "validity" element and "trial" and
 * "temporary" attributes. GetProduct finds a product by license code. Equality compares the flags,
 * the expiry and the products in order.
 */
using System.Linq;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.LicenseCoreShared
{
	public class License
	{
		/// <summary>
		/// A parameterless instance starts as a trial with no products and the default DateTime;
		/// XmlSerializer needs this constructor to create instances.
		/// </summary>
		public License()
		{
			Products = Array.Empty<Product>();
			ValidTo = default;
			IsTrial = true;
			IsTemporary = false;
		}

		public License(IEnumerable<Product> products, DateTime validDate, bool isTrial, bool isTemporary)
		{
			// A null sequence becomes an empty array, and ToArray copies, so later changes to the
			// caller's sequence do not reach the license.
			Products = products?.ToArray() ?? Array.Empty<Product>();
			ValidTo = validDate;
			IsTrial = isTrial;
			IsTemporary = isTemporary;
		}

		[XmlArray(ElementName = "products"), XmlArrayItem("product")]
		public Product[] Products;

		[XmlElement(ElementName = "validity")]
		public DateTime ValidTo { get; set; }

		[XmlAttribute(AttributeName = "trial")]
		public bool IsTrial { get; set; }

		[XmlAttribute(AttributeName = "temporary")]
		public bool IsTemporary { get; set; }

		/// <summary>
		/// Returns the first product whose LicenseCode matches, or the type's default when none
		/// does.
		/// </summary>
		public Product GetProduct(int licenseCode)
		{
			return Products.FirstOrDefault(p => p.LicenseCode == licenseCode);
		}

		public override string ToString()
		{
			string productsValue;
			if (Products == null)
			{
				productsValue = "No licenses";
			}
			else
			{
				var productsString = new System.Text.StringBuilder();
				foreach (var product in Products)
				{
					// Each product is followed by "; ", so the text ends with a trailing
					// separator.
					productsString.Append(product).Append("; ");
				}
				productsValue = productsString.ToString();
			}

			return $"Pilot License: Trial {IsTrial}, Temporary {IsTemporary} Valid to {ValidTo}, Licenses: {productsValue}";
		}

		public override bool Equals(object obj)
		{
			if (!(obj is License other))
			{
				return false;
			}

			if (IsTrial != other.IsTrial || IsTemporary != other.IsTemporary || !ValidTo.Equals(other.ValidTo))
			{
				return false;
			}

			if (Products == other.Products)
			{
				return true;
			}

			if (Products != null && Products.SequenceEqual(other.Products))
			{
				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			var hashCode = IsTrial.GetHashCode();
			hashCode = (hashCode*397) ^ IsTemporary.GetHashCode();
			hashCode = (hashCode*397) ^ ValidTo.GetHashCode();
			// Multiplying in each product's hash makes the result independent of product order.
			return Products.Aggregate(hashCode, (current, product) => current * product.GetHashCode());
		}
	}
}
