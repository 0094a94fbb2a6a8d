/*
 * Serializes an object to an indented XML string with no XML declaration and no default namespace
 * attributes, using writer settings that are built once and shared.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Welletec.Pilot.BimUtils.Tools
{
    public static class XmlSerializerExtensions
    {
        private static readonly XmlWriterSettings WriterSettings = new XmlWriterSettings
        {
            OmitXmlDeclaration = true,
            Indent = true
        };
        /// <summary>
        /// This single entry mapping an empty prefix to an empty namespace is what stops
        /// XmlSerializer from adding its default namespace declarations.
        /// </summary>
        private static readonly XmlSerializerNamespaces EmptyNamespaces = new XmlSerializerNamespaces(new[]
        {
            new XmlQualifiedName("", "")
        });

        public static string SerializeToString(this XmlSerializer serializer, object o)
        {
            using (var writer = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(writer, WriterSettings))
                {
                    serializer.Serialize(xmlWriter, o, EmptyNamespaces);
                    return writer.ToString();
                }
            }
        }
    }
}
