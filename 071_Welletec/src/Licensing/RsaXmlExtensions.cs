/*
 * Converts RSA keys to and from an XML text form whose element names and template come from
 * TextResources. ImportFromXml reads each child element of a matching root as Base64 key fields
 * and loads them into the RSA instance. ExportToXml fills a template with the same fields, and its
 * empty strings for null fields read back as null on import.
 */
using System;
using System.Security.Cryptography;
using System.Xml;

namespace Licensing
{
    internal static class RsaXmlExtensions
    {
        public static void ImportFromXml(this RSA rsa, string xmlString)
        {
            var parameters = new RSAParameters();
            var xmlDocument = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs or
            // entities.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xmlString);
            // Any other root element name throws before the key is touched.
            if (xmlDocument.DocumentElement.Name.Equals(TextResources.GetString4()))
                foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes)
                {
                    var nodeName = node.Name;
                    // Empty text gives a null field. Unmatched child names are ignored, and a
                    // repeated name overwrites the earlier value.
                    if (nodeName == TextResources.GetString5()) parameters.Modulus = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                    else if (nodeName == TextResources.GetString6()) parameters.Exponent = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                    else if (nodeName == TextResources.GetString7()) parameters.P = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                    else if (nodeName == TextResources.GetString8()) parameters.Q = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                    else if (nodeName == TextResources.GetString9()) parameters.DP = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                    else if (nodeName == TextResources.GetString10()) parameters.DQ = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                    else if (nodeName == TextResources.GetString11()) parameters.InverseQ = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                    else if (nodeName == TextResources.GetString12()) parameters.D = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText);
                }
            else
                throw new Exception(TextResources.GetString13());
            // Runs once, after all children are read. Fields with no element stay null, so
            // public-only XML imports just a public key.
            rsa.ImportParameters(parameters);
        }

        public static string ExportToXml(this RSA rsa, bool includePrivateParameters)
        {
            var parameters = rsa.ExportParameters(includePrivateParameters);
            // The template's placeholders 0 to 7 take Modulus, Exponent, P, Q, DP, DQ, InverseQ
            // and D in that order. With includePrivateParameters false, P through D are null and
            // format as empty strings.
            return string.Format(TextResources.GetString14(),
              parameters.Modulus != null ? Convert.ToBase64String(parameters.Modulus) : null,
              parameters.Exponent != null ? Convert.ToBase64String(parameters.Exponent) : null,
              parameters.P != null ? Convert.ToBase64String(parameters.P) : null,
              parameters.Q != null ? Convert.ToBase64String(parameters.Q) : null,
              parameters.DP != null ? Convert.ToBase64String(parameters.DP) : null,
              parameters.DQ != null ? Convert.ToBase64String(parameters.DQ) : null,
              parameters.InverseQ != null ? Convert.ToBase64String(parameters.InverseQ) : null,
              parameters.D != null ? Convert.ToBase64String(parameters.D) : null);
        }
    }
}
