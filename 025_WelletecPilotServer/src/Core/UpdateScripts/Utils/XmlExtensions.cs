/*
 * String extensions that parse configuration text into its root XML element, as an XmlNode or as
 * an XElement, returning null instead of throwing when parsing fails.
 */
using System.Xml.Linq;

namespace Welletec.Pilot.Server.Core.UpdateScripts.Utils
{
    public static class XmlExtensions
    {
        public const string TYPE_CONFIGURATION_ROOT_ELEMENT_DEFAULT_NAME = "Configuration";

        public static System.Xml.XmlNode ParseNode(this string configuration)
        {
            // There is no empty check here: null or empty text makes LoadXml throw, and the catch
            // turns that into null.
            try
            {
                var doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(configuration);
                return doc.DocumentElement;
            }
            catch
            {
                return null;
            }
        }

        public static XElement ParseXml(this string configuration)
        {
            if (string.IsNullOrEmpty(configuration))
            {
                return null;
            }

            try
            {
                return XElement.Parse(configuration);
            }
            catch
            {
                return null;
            }
        }
    }
}
