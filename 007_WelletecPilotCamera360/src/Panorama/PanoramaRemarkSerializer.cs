/*
 * Converts a remark's 3D position to and from XML text with XmlSerializer, so DeserializeData
 * reads what SerializeData writes.
 */
using System;
using System.IO;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace Welletec.Pilot.Camera360.Panorama
{
    internal class PanoramaRemarkSerializer
    {
        public static string SerializeData(Point3D position)
        {
            var serializedData = string.Empty;
            var serializer = new XmlSerializer(typeof(Point3D));

            using (var sw = new StringWriter())
            {
                serializer.Serialize(sw, position);
                serializedData = sw.ToString();
            }

            return serializedData;
        }

        public static Point3D DeserializeData(string xml)
        {
            var deserialized = new Point3D();
            // Null or empty input, and XML that XmlSerializer rejects with
            // InvalidOperationException, both yield the origin (0, 0, 0) rather than an error.
            if (string.IsNullOrEmpty(xml))
                return deserialized;

            try
            {
                var serializer = new XmlSerializer(typeof(Point3D));
                using (TextReader reader = new StringReader(xml))
                {
                    deserialized = (Point3D)serializer.Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
            }

            return deserialized;
        }
    }
}
