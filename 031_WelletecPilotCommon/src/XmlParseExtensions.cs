using System.Xml.Linq;

namespace Welletec.Pilot.Common
{
    public static class XmlParseExtensions
    {
        /// <summary>
        /// The configuration's root element; null when it is null, empty or not well-formed XML.
        /// </summary>
        public static XElement TryParseXml(this string configuration)
        {
            if (string.IsNullOrEmpty(configuration))
                return null;

            try
            {
                return XElement.Parse(configuration);
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }
    }
}
