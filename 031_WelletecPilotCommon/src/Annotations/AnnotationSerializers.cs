/*
 * Holds shared XmlSerializer instances for annotation container lists and annotation messages. It
 * also turns a list of annotation containers into one XML string without indentation.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common.Annotations
{
    public static class AnnotationSerializers
    {
        /// <summary>
        /// XmlSerializer.FromTypes returns one serializer per type, in input order, so index 0 is
        /// the one for List&lt;AnnotationContainer&gt;; the single container type is generated
        /// alongside it.
        /// </summary>
        public static readonly XmlSerializer AnnotationSerializer =
            XmlSerializer.FromTypes(
                new[] {typeof(List<AnnotationContainer>), typeof(AnnotationContainer)})[0];

        public static readonly XmlSerializer MessageSerializer =
            XmlSerializer.FromTypes(
                new[] {typeof(DAnnotationMessage)})[0];

        public static string SerializeToString(List<AnnotationContainer> annotationContainers)
        {
            // Indentation is off, so element markup is written on one line, and newline characters
            // inside values are left as they are.
            var xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = false;
            xmlWriterSettings.NewLineHandling = NewLineHandling.None;

            using (StringWriter writer = new StringWriter())
            using (var xmlWriter = XmlWriter.Create(writer, xmlWriterSettings))
            {
                AnnotationSerializer.Serialize(xmlWriter, annotationContainers);
                return writer.ToString();
            }
        }
    }
}
