/*
 * Holds a collection of annotation statuses and converts it to and from XML with XmlSerializer.
 * ToXmlString writes the whole object, and GetFromXml builds a fresh instance from a string.
 */
using Welletec.Pilot.XpsRender.Annotations.Chat;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    public class AnnotationsStatusList
    {
        /// <summary>
        /// This is a public field, so XmlSerializer includes it in the XML.
        /// </summary>
        public ObservableCollection<AnnotationStatus> Statuses;

        public AnnotationsStatusList()
        {
            Statuses = new ObservableCollection<AnnotationStatus>();
        }

        public string ToXmlString()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AnnotationsStatusList));
            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, this);
                return textWriter.ToString();
            }
        }

        public static AnnotationsStatusList GetFromXml(string xml)
        {
            AnnotationsStatusList result = new AnnotationsStatusList();

            // Null or empty input gives an empty list instead of an error.
            if (string.IsNullOrEmpty(xml))
            {
                return result;
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AnnotationsStatusList));
                using (TextReader reader = new StringReader(xml))
                {
                    // Malformed XML makes Deserialize throw InvalidOperationException. That
                    // exception is swallowed, and the empty list created above is returned.
                    result = serializer.Deserialize(reader) as AnnotationsStatusList;
                }
            }
            catch (System.InvalidOperationException)
            { }

            return result;
        }
    }

}
