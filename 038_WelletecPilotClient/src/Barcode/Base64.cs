/*
 * Packs a document id and a version marker into a Base64 string and unpacks it again. The GUID's
 * 16 bytes are followed by the marker's BitConverter bytes, which use the machine's byte order, so
 * decoding tells the two formats apart only by total length.
 */
using System;
using System.Linq;
using System.Text;

namespace Welletec.Pilot.Client.Barcode
{
    public class Base64
    {
        [Obsolete("Не использовать!!! Старый способ по номеру версии")]
        internal static string EncodeDocumentLink(Guid guid, short version)
        {
            var guidAndVersion = guid.ToByteArray().Concat(BitConverter.GetBytes(version));
            return Convert.ToBase64String(guidAndVersion.ToArray());
        }

        public static string EncodeDocumentLink(Guid guid, long versionTime)
        {
            var guidAndVersion = guid.ToByteArray().Concat(BitConverter.GetBytes(versionTime));
            return Convert.ToBase64String(guidAndVersion.ToArray());
        }

        /// <summary>
        /// Throws ArgumentException for a plain GUID string. A decoded length of 18 yields (guid,
        /// null, version) and 24 yields (guid, versionTime, null). Any other length yields (guid,
        /// null, null) from the first 16 bytes, and the Guid constructor throws when fewer than 16
        /// bytes decode.
        /// </summary>
        public static Tuple<Guid, long?, short?> DecodeDocumentLink(string base64)
        {
            if(Guid.TryParse(base64, out _))
                throw new ArgumentException("base64 is Guid");

            base64 = base64.Replace("-", "/").Replace("_", "+");
            var docInBytes = Convert.FromBase64String(base64);
            switch (docInBytes.Length)
            {
                case 16 + 2:
                    return new Tuple<Guid, long?, short?>(new Guid(docInBytes.Take(16).ToArray()), null, BitConverter.ToInt16(docInBytes, 16));
                case 16 + 8:
                    return new Tuple<Guid, long?, short?>(new Guid(docInBytes.Take(16).ToArray()), BitConverter.ToInt64(docInBytes, 16), null);
                default:
                    return new Tuple<Guid, long?, short?>(new Guid(docInBytes.Take(16).ToArray()), null, null);
            }
        }
    }
}
