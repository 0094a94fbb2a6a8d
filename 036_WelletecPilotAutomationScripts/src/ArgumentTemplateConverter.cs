using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welletec.Pilot.AutomationScripts
{
    /// <summary>
    /// Конвертер объекта <see cref="ArgumentTemplate"/>.
    /// </summary>
    public class ArgumentTemplateConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Свойство, указывающее можно ли писать в поток данный конвертер.
        /// </summary>
        public override bool CanWrite => true;  

        /// <summary>
        /// Свойство, указывающее можно ли читать типы через данный конвертер.
        /// </summary>
        public override bool CanRead => true;

        /// <summary>
        /// Проверка возможности конвертации.
        /// </summary>
        /// <param name="objectType">Тип проверяемого объекта.</param>
        /// <returns> Возможность конвертации для данного типа.</returns>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ArgumentTemplate);
        }

        /// <summary>
        /// Производит запись в поток.
        /// </summary>
        /// <param name="writer">Объект <see cref="JsonWriter"/>, предоставляющий средства записи в поток.</param>
        /// <param name="value">Записываемый объект.</param>
        /// <param name="serializer">Используемый сериализатор.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Values that are not ArgumentTemplate write nothing, which can leave the JSON writer
            // in an invalid state.
            if (value is ArgumentTemplate argumentTemplate)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("separator");
                writer.WriteValue(argumentTemplate.Separator);

                writer.WritePropertyName("itemFormat");
                writer.WriteValue(argumentTemplate.ItemFormat);

                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Проиводит чтение из потока.
        /// </summary>
        /// <param name="reader">Объект <see cref="JsonReader"/>, предоставляющий средства чтения из потока.</param>
        /// <param name="objectType">Тип читаемого объекта.</param>
        /// <param name="existingValue">Существующиее значение.</param>
        /// <param name="serializer">Используемый сериализатор.</param>
        /// <returns> Объект <see cref="Object"/> из потока.</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Null or non-object tokens deserialize to null, not to an empty template.
            if (reader.TokenType != JsonToken.StartObject)
                return null;

            var obj = JObject.Load(reader);
            // An empty object {} gives a default template without running ReadObject.
            return obj.HasValues ? ReadObject(obj) : new ArgumentTemplate();
        }

        /// <summary>
        /// Производит чтение JSON объекта.
        /// </summary>
        /// <param name="obj">Объект <see cref="Object"/>, перед чтением.</param>
        /// <returns> Объект <see cref="Object"/> после чтения.</returns>
        public static object ReadObject(JObject obj)
        {
            // A missing key becomes an empty string, not null. Keys are matched case-sensitively
            // against the AutomationParams names.
            var argumentTemplate = new ArgumentTemplate
            {
                Separator = obj.TryGetValue(AutomationParams.Separator, out var separator) ? separator.ToString() : string.Empty,
                ItemFormat = obj.TryGetValue(AutomationParams.ItemFormat, out var itemFormat) ? itemFormat.ToString() : string.Empty
            };

            return argumentTemplate;
        }
    }
}
