/*
 * Converts Workflow templates to and from XML text with XmlSerializer, passing UTF-8 bytes through
 * a memory stream in both directions. A new serializer is created on each call, so the calls share
 * no state.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Welletec.Pilot.SDK.TaskTemplates;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    [System.Obsolete]
    public static class WorkflowSerializer
    {
        public static Workflow Deserialize(string str)
        {
            var serializer = GetSerializer();
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                // Input that is not valid Workflow XML makes XmlSerializer throw
                // InvalidOperationException.
                return (Workflow) serializer.Deserialize(ms);
            }
        }

        public static string Serialize(Workflow wf)
        {
            var serializer = GetSerializer();
            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, wf);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static XmlSerializer GetSerializer()
        {
            return new XmlSerializer(typeof(Workflow));
        }
    }
}
