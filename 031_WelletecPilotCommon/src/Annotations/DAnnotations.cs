/*
 * Holds the annotations and user states of one set and round-trips the whole object as XML with
 * XmlSerializer.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common.Annotations
{
    public class DAnnotations
    {
        public List<DAnnotation> Annotations = new List<DAnnotation>();

        public List<MUserState> UserStates = new List<MUserState>();

        /// <summary>
        /// Disposing the StreamWriter also closes outStream, so callers cannot write to it or
        /// rewind it after this call.
        /// </summary>
        public void Serialize(Stream outStream)
        {
            using (var writer = new StreamWriter(outStream))
            {
                var serializer = new XmlSerializer(typeof(DAnnotations));
                serializer.Serialize(writer, this);
                writer.Flush();
            }
        }

        public static DAnnotations Deserialize(Stream stream)
        {
            // A new serializer is built on each call.
            var serializer = new XmlSerializer(typeof(DAnnotations));
            return serializer.Deserialize(stream) as DAnnotations;
        }
    }
}
