/*
 * Turns a Configuration into an XML string and back with XmlSerializer, building a new serializer
 * on each call.
 */
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.Server.Core.Config;

namespace Welletec.Pilot.Server.Core.Config
{
    public class StringConfigurationSerializer
    {
        public static string Serialize(Configuration config)
        {
            var serializer = new XmlSerializer(typeof(Configuration));
            using (var result = new StringWriter())
            {
                serializer.Serialize(result, config);
                return result.ToString();
            }
        }

        public static Configuration Deserialize(string configuration)
        {
            var serializer = new XmlSerializer(typeof(Configuration));
            // The watch is attached before Deserialize so it sees the whole read, and ThrowIfFound
            // runs after the object is built, so the config is returned only if that check passes.
            var unknowns = UnknownInputLimit.Watch(serializer);
            using (var reader = new StringReader(configuration))
            {
                var config = (Configuration)serializer.Deserialize(reader);
                unknowns.ThrowIfFound();
                return config;
            }
        }
    }
}
