using Newtonsoft.Json;
using System;
using System.Collections;

namespace Welletec.Pilot.AutomationScripts
{
    /// <summary>
    /// Сериалайзер может вызываться для каждого сериализуемого объекта, 
    /// чтобы он мог определить, как именно сериализовать данный объект. 
    /// Листы сериализуются в Json-массив, элементы которого разделены запятой
    /// Словари сериализуются в Json-объект, пары ключ-значение в котором разделены запятой, а ключ и значение - двоеточием
    /// Для остальных объектов сериализация происходит аналогично.
    /// При сериализации в массив, формат печати изменен на default, чтобы элементы массива не разделялись переносом строки
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Arrays are written with no formatting so their items stay on one line; the formatting is
        /// reset to the serializer's afterwards, not to the writer's prior value.
        /// </summary>
        public static void WriteArray(ref JsonWriter writer, IList list, JsonSerializer serializer)
        {
            writer.Formatting = Formatting.None;
            writer.WriteStartArray();
            foreach (var item in list)
            {
                // A null item is written as a JSON null.
                var itemType = item?.GetType() ?? typeof(object);
                WriteObject(ref writer, null, itemType, item, serializer);
            }
            writer.WriteEndArray();
            writer.Formatting = serializer.Formatting;
        }

        public static void WriteDictionary(ref JsonWriter writer, IDictionary dict, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var key in dict.Keys)
            {
                var value = dict[key];
                // A null value is written as a JSON null as well.
                var valueType = value?.GetType() ?? typeof(object);
                WriteObject(ref writer, key.ToString(), valueType, value, serializer);
            }
            writer.WriteEndObject();
        }

        public static void WriteObject(ref JsonWriter writer, string name, Type type, object value, JsonSerializer serializer)
        {
            // A null or empty name writes a bare value, which is how array items are written; an
            // empty-string dictionary key therefore loses its property name.
            if (!string.IsNullOrEmpty(name))
                writer.WritePropertyName(name);

            // Lists are checked before dictionaries; non-generic collections that are not arrays
            // fall through to WriteValue.
            if ((type.IsGenericType || type.IsArray) && value is IList list)
            {
                WriteArray(ref writer, list, serializer);
            }
            else if (type.IsGenericType && value is IDictionary dict)
            {
                WriteDictionary(ref writer, dict, serializer);
            }
            else if (type.IsEnum)
            {
                // Enums are written by name, not by number.
                writer.WriteValue(value.ToString());
            }
            else
            {
                writer.WriteValue(value);
            }
        }
    }
}
