using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// An exception in wire form: its JSON text with type names, which ExceptionSerializationBinder
    /// checks when it is read back.
    /// </summary>
    [ProtoContract]
    public class ProtoExceptionInfo
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = ExceptionSerializationBinder.Instance,
            MaxDepth = RpcInputLimits.DefaultDepth
        };

        [ProtoMember(1)]
        public string JsonData { get; set; }

        /// <summary>
        /// An exception that cannot be written as it is travels as a plain Exception carrying its
        /// type name and message.
        /// </summary>
        public static ProtoExceptionInfo Serialize(Exception ex)
        {
            string json;
            try
            {
                json = JsonConvert.SerializeObject(ex, typeof(Exception), Settings);
            }
            catch (Exception)
            {
                json = JsonConvert.SerializeObject(new Exception($"{ex.GetType().FullName}: {ex.Message}"), typeof(Exception), Settings);
            }

            return new ProtoExceptionInfo { JsonData = json };
        }

        /// <summary>
        /// A type the binder does not allow, or text that is not an exception, gives a plain
        /// Exception with the message that was sent.
        /// </summary>
        public static Exception Deserialize(ProtoExceptionInfo info)
        {
            if (info?.JsonData == null)
                return null;

            try
            {
                return JsonConvert.DeserializeObject<Exception>(info.JsonData, Settings)
                       ?? new Exception(info.JsonData);
            }
            catch (JsonException)
            {
                return new Exception(ReadMessage(info.JsonData));
            }
        }

        /// <summary>
        /// The body of an error reply: the serialized info as one length-prefixed frame.
        /// </summary>
        public static byte[] GetExceptionData(Exception ex)
        {
            using (var stream = new MemoryStream())
            {
                TransportSerializer.Serialize(stream, Serialize(ex));
                return stream.ToArray();
            }
        }

        private static string ReadMessage(string json)
        {
            try
            {
                var obj = JObject.Parse(json);
                var className = (string)obj["ClassName"];
                var message = (string)obj["Message"];
                return string.IsNullOrEmpty(className) ? message : $"{className}: {message}";
            }
            catch (JsonException)
            {
                return json;
            }
        }
    }
}
