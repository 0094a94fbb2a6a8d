using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Configuration of an inherited attribute: the type and attribute whose value it shows.
    /// Round-trips through XmlSerializer, e.g.
    /// &lt;InheritedAttributeConfiguration TypeId="12" AttributeName="name" /&gt;.
    /// </summary>
    [XmlRoot(nameof(InheritedAttributeConfiguration))]
    public class InheritedAttributeConfiguration
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(InheritedAttributeConfiguration));

        [XmlAttribute]
        public int TypeId { get; set; }

        [XmlAttribute]
        public string AttributeName { get; set; }

        public string Serialize()
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (var text = new StringWriter())
            {
                // No XML declaration, so the text can stand as an attribute configuration.
                using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    Serializer.Serialize(writer, this, namespaces);
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// Null or empty text gives an empty configuration (TypeId 0, no attribute name);
        /// malformed XML throws InvalidOperationException.
        /// </summary>
        public static InheritedAttributeConfiguration Deserialize(string configuration)
        {
            if (string.IsNullOrEmpty(configuration))
                return new InheritedAttributeConfiguration();

            using (var reader = new StringReader(configuration))
            {
                return (InheritedAttributeConfiguration)Serializer.Deserialize(reader);
            }
        }
    }
}
