/*
 * Newtonsoft converters that read a JSON object into a string-keyed dictionary and write
 * dictionaries back as JSON objects. The non-generic reader turns nested objects and arrays into
 * dictionaries and lists through JObjectExtensions.ToDictionary. The generic reader keeps only
 * object-valued or null entries, each converted to T. Writing is shared in the base class and
 * handed to JsonHelper.WriteDictionary.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Welletec.Pilot.AutomationScripts
{
    internal class DictionaryConverter<T> : DictionaryConverterBase
    {
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Any token other than an object start yields an empty dictionary rather than null.
            if (reader.TokenType != JsonToken.StartObject)
                return new Dictionary<string, T>();
            var jObject = JObject.Load(reader);
            return jObject.ToDictionary<T>();
        }
    }


    internal class DictionaryConverter : DictionaryConverterBase
    {
        public override object ReadJson(JsonReader reader,
            System.Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.StartObject)
                return new Dictionary<string, object>();
            var jObject = JObject.Load(reader);
            return jObject.ToDictionary();
        }
    }


    internal abstract class DictionaryConverterBase : Newtonsoft.Json.JsonConverter
    {
        public override bool CanWrite => true;


        public override bool CanRead => true;

        public override bool CanConvert(System.Type objectType)
        {
            // Matches only the exact type Dictionary<string, object>, not other dictionary types.
            return objectType == typeof(Dictionary<string, object>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // JsonHelper.WriteArray switches to no formatting inside arrays and restores this
            // serializer setting afterwards.
            writer.Formatting = serializer.Formatting;
            if (value is IDictionary dic)
            {
                JsonHelper.WriteDictionary(ref writer, dic, serializer);
            }
        }
    }
}
