/*
 * Serializes AutomationScript as a JSON object with name, triggers and ispaused properties.
 * Triggers is kept as JSON text. Reading renders the triggers token back to a string using the
 * serializer's formatting. Writing parses that string as a JSON array and embeds it. ispaused is
 * written only when true.
 */
using Welletec.Pilot.DataClasses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Welletec.Pilot.AutomationScripts
{
    public class AutomationScriptJsonConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanWrite => true;


        public override bool CanRead => true;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(AutomationScript);
        }


        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A token other than an object start, such as null, gives a null script.
            if (reader.TokenType != JsonToken.StartObject)
                return null;

            var jo = JObject.Load(reader);
            // An empty object {} yields a script with default property values.
            if (jo.HasValues)
            {
                // IsPaused depends only on whether the ispaused key exists, not on its value; a
                // missing name or triggers becomes an empty string.
                return new AutomationScript
                {
                    Name = jo.TryGetValue("name", out var nameValue) ? nameValue.ToString() : string.Empty,
                    Triggers = jo.ContainsKey("triggers") ? jo["triggers"].ToString(serializer.Formatting) : string.Empty,
                    IsPaused = jo.ContainsKey("ispaused")
                };
            }
            return new AutomationScript();
        }


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is AutomationScript scr)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("name");
                writer.WriteValue(scr.Name);
                // Null or empty Triggers omits the property, which then reads back as an empty
                // string.
                if (!string.IsNullOrEmpty(scr.Triggers))
                {
                    writer.WritePropertyName("triggers");
                    // Triggers must be JSON array text, for example [{...}], or JArray.Parse
                    // throws.
                    var arr = JArray.Parse(scr.Triggers);
                    arr.WriteTo(writer);
                }
                if (scr.IsPaused)
                {
                    writer.WritePropertyName("ispaused");
                    writer.WriteValue(true);
                }
                writer.WriteEndObject();
            }
        }
    }
}
