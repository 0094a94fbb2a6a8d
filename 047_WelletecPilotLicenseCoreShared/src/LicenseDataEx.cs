/*
 * Wraps a LicenseData with expired and corrupted flags under the fixed XML root
 * "LicenseDataAdmin", and nests the record as its "LicenseData" element. One static serializer
 * does all reading and writing. LicenseInformationResolver reads these flags and the nested data
 * to derive a license state, and IsTopLicense inspects the products of the issued license.
 */
using System.IO;
using System.Xml.Serialization;
using static System.Enum;

namespace Welletec.Pilot.LicenseCoreShared
{
    [XmlRoot(ElementName = "LicenseDataAdmin")]
    public class LicenseDataEx
    {
        /// <summary>
        /// Built once when the type is initialized and shared by FromXml and ToXml instead of being
        /// created on each call.
        /// </summary>
        public static readonly XmlSerializer Serializer = XmlSerializer.FromTypes(new[] { typeof(LicenseDataEx) })[0];
        
        [XmlElement(ElementName = "IsExpired")]
        public bool IsExpired { get; set; }

        [XmlElement(ElementName = "IsCorrupted")]
        public bool IsCorrupted { get; set; }

        [XmlElement(ElementName = "LicenseData")]
        public LicenseData LicenseData { get; set; }

        public LicenseDataEx()
        {
        }

        public LicenseDataEx(LicenseData licenseData, bool isExpired, bool isCorrupted)
        {
            IsExpired = isExpired;
            IsCorrupted = isCorrupted;
            LicenseData = licenseData;
        }

        public static LicenseDataEx FromXml(Stream stream)
        {
            var licenseData = (LicenseDataEx)Serializer.Deserialize(stream);
            return licenseData;
        }

        public void ToXml(Stream stream)
        {
            // Writes with default serializer settings, not with the writer from LicenseTools that
            // LicenseData.ToXml uses.
            Serializer.Serialize(stream, this);
        }

        /// <summary>
        /// Returns true as soon as any product has code 103 or 90 and at least one workplace. For
        /// example, with products {90, 0 workplaces} and {103, 2}, the first is skipped and the
        /// second returns true. A missing record or missing license gives false.
        /// </summary>
        public bool IsTopLicense()
        {
            if (LicenseData == null || LicenseData.License == null)
                return false;

            foreach (var product in LicenseData.License.Products)
            {
                if ((product.LicenseCode == 103 
                    || product.LicenseCode == 90)
                    && product.Workplaces > 0)
                    return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((LicenseDataEx) obj);
        }

        protected bool Equals(LicenseDataEx other)
        {
            // The static Equals lets either side have a null LicenseData.
            return IsExpired == other.IsExpired && IsCorrupted == other.IsCorrupted && Equals(LicenseData, other.LicenseData);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = IsExpired.GetHashCode();
                hashCode = (hashCode*397) ^ IsCorrupted.GetHashCode();
                hashCode = (hashCode*397) ^ (LicenseData != null ? LicenseData.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
