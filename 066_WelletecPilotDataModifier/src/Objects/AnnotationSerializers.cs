/*
 * Holds shared XML serializers for annotation containers and annotation messages, and turns an
 * annotation container into a single-line XML string.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier.Objects
{
    public static class AnnotationSerializers
    {
        /// <summary>
        /// The framework does not cache serializers made by FromTypes, so building them once in
        /// static fields avoids generating a new serializer assembly on every use.
        /// </summary>
        public static readonly XmlSerializer AnnotationSerializer = XmlSerializer.FromTypes(new[] { typeof(AnnotationContainer) })[0];
        public static readonly XmlSerializer MessageSerializer = XmlSerializer.FromTypes(new[] { typeof(DAnnotationMessage) })[0];

        public static string SerializeToString(AnnotationContainer annotation)
        {
            var settings = new XmlWriterSettings { Indent = false, NewLineHandling = NewLineHandling.None };
            using (var stringWriter = new StringWriter())
            using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
            {
                AnnotationSerializer.Serialize(xmlWriter, annotation);
                return stringWriter.ToString();
            }
        }
    }
}
