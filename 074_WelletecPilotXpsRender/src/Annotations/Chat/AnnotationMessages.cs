/*
 * Wraps a message list and round-trips it through XML using an XmlSerializer for the wrapper type.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    public class AnnotationMessages
    {
        /// <summary>
        /// Starts empty, so a new instance serializes with no messages.
        /// </summary>
        public List<DAnnotationMessage> Messages = new List<DAnnotationMessage>();

        public void Serialize(Stream outStream)
        {
            // Disposing this writer also closes outStream, so callers cannot reuse the stream
            // afterward.
            using (var sw = new StreamWriter(outStream))
            {
                var serializer = new XmlSerializer(typeof(AnnotationMessages));
                serializer.Serialize(sw, this);
                sw.Flush();
            }
        }

        public static AnnotationMessages Deserialize(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(AnnotationMessages));
            return serializer.Deserialize(stream) as AnnotationMessages;
        }
    }
}
