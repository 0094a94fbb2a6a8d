/*
 * Converts a Workflow to and from an XML string using XmlSerializer. Text is encoded as UTF-8
 * bytes on the way in and decoded from UTF-8 on the way out, and each call builds its own
 * serializer.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Welletec.Pilot.Server.UpdateScripts.OldTypes
{
    public static class WorkflowSerializer
    {
        public static Workflow Deserialize(string str)
        {
            var serializer = GetSerializer();
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                // Throws if the XML is malformed or does not match the Workflow shape.
                return (Workflow)serializer.Deserialize(stream);
            }
        }

        public static string Serialize(Workflow wf)
        {
            var serializer = GetSerializer();
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, wf);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static XmlSerializer GetSerializer()
        {
            return new XmlSerializer(typeof(Workflow));
        }
    }
}
