/*
 * Saves and loads BimModelCheckResults. Serialize writes protobuf-net binary to a file, creating
 * or truncating it. Deserialize reads that binary format from a stream and leaves the stream open.
 * DeserializeFromJson reads a JSON form with a default Json.NET serializer, and closing its
 * readers also closes the stream passed in.
 */
using System.IO;
using Newtonsoft.Json;
using ProtoBuf;

namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    public class BimModelCheckerSerialize
    {
        public static void Serialize(BimModelCheckResults result, string resultFileName)
        {
            using (FileStream stream = new FileStream(resultFileName, FileMode.Create, FileAccess.ReadWrite))
            {
                Serializer.Serialize(stream, result);
            }
        }

        public static BimModelCheckResults Deserialize(Stream stream)
        {
            return Serializer.Deserialize<BimModelCheckResults>(stream);
        }

        public static BimModelCheckResults DeserializeFromJson(Stream stream)
        {
            using (StreamReader sr = new StreamReader(stream))
            using (JsonTextReader reader = new JsonTextReader(sr))
            {
                var ser = new JsonSerializer();
                return ser.Deserialize<BimModelCheckResults>(reader);
            }
        }
    }
}
