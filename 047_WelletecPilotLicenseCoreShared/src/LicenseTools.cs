/*
 * Builds the XmlWriter used by LicenseData.ToXml: UTF-8 without a byte order mark, throwing on
 * invalid bytes, indented by two spaces.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace Welletec.Pilot.LicenseCoreShared
{
    public class LicenseTools
    {
        public static XmlWriter GetXmlWriter(Stream stream)
        {
            var utf8WithoutBom = new UTF8Encoding( /*encoderShouldEmitUTF8Identifier*/
                false, /*throwOnInvalidBytes*/true);
            var xmlWriter = new XmlTextWriter(stream, utf8WithoutBom) { Formatting = Formatting.Indented, Indentation = 2 };
            return xmlWriter;
        }
    }
}
