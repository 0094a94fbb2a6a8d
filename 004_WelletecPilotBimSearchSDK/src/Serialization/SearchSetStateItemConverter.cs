/*
 * Polymorphic reader for search set items. Each JSON object is buffered so its integer item_type
 * can be read first. A matching expression or group instance is then created and filled through a
 * reader copied from the original, with the original's settings. Nested Items elements come back
 * through this converter. An expression's loosely typed Value is then converted to the CLR type
 * its DataType names. Writing is left to Json.NET's default serialization.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welletec.Pilot.Bim.Search.SDK.Serialization
{
    internal class SearchSetStateItemConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Returning false makes Json.NET serialize items by default, so WriteJson is never
        /// reached.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            // Loading the whole object is needed so item_type can be read wherever it appears
            // among the keys before the target type is chosen.
            JObject jsonObject = JObject.Load(reader);
            JProperty itemTypeProperty = jsonObject.Property("item_type");
            if (itemTypeProperty == null)
                throw new System.Runtime.Serialization.SerializationException("Failed to read 'item_type' property");

            // item_type must be numeric, which matches Json.NET's default output for enums.
            var itemType = (SearchSetItemType)itemTypeProperty.Value.Value<int>();
            object instance = Create(itemType);
   
            // Populate the object properties
            using (JsonReader jsonObjectReader = CopyReaderForObject(reader, jsonObject))
            {
                // Populate fills the concrete instance directly, so this converter is not
                // re-entered for the same object. The original reader is already past the object,
                // so a fresh reader over the buffered JObject is used.
                serializer.Populate(jsonObjectReader, instance);
            }

            if (instance is SearchSetExpressionState expressionState)
                PrepareExpressionValueWithType(expressionState);

            return instance;
        }

        /// <summary>
        /// Copies the culture, date, float and depth settings so that values inside the buffered
        /// object parse the same way they would from the outer reader.
        /// </summary>
        public static JsonReader CopyReaderForObject(JsonReader reader, JToken jToken)
        {
            JsonReader jsonObjectReader = jToken.CreateReader();
            jsonObjectReader.Culture = reader.Culture;
            jsonObjectReader.DateFormatString = reader.DateFormatString;
            jsonObjectReader.DateParseHandling = reader.DateParseHandling;
            jsonObjectReader.DateTimeZoneHandling = reader.DateTimeZoneHandling;
            jsonObjectReader.FloatParseHandling = reader.FloatParseHandling;
            jsonObjectReader.MaxDepth = reader.MaxDepth;
            jsonObjectReader.SupportMultipleContent = reader.SupportMultipleContent;
            return jsonObjectReader;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(SearchSetStateItem).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Any item_type other than Expression or Group throws NotSupportedException, which
        /// TryDeserializeFromJson reports as false.
        /// </summary>
        private static object Create(SearchSetItemType itemType)
        {
            switch (itemType)
            {
                case SearchSetItemType.Expression:
                    return new SearchSetExpressionState();
                case SearchSetItemType.Group:
                    return new SearchSetGroupState();
                default:
                    throw new System.NotSupportedException(String.Format("{0}: '{1}'", nameof(SearchSetItemType), itemType));
            }
        }
        
        /// <summary>
        /// Json.NET hands an untyped value over as long, double, string, bool or whatever date
        /// parsing produced. A null value is kept for every type. String and Long pass through
        /// unchanged. Unknown, or any other type with a non-null value, throws.
        /// </summary>
        private static void PrepareExpressionValueWithType(SearchSetExpressionState expression)
        {
            if (expression?.Value == null)
                return;

            switch (expression.DataType)
            {
                case PropertyDataType.Double:
                    expression.Value = GetDoubleValue(expression.Value);
                    return;
                case PropertyDataType.Boolean:
                    expression.Value = GetBoolValue(expression.Value);
                    return;
                case PropertyDataType.Guid:
                    expression.Value = GetGuidValue(expression.Value);
                    return;
                case PropertyDataType.DateTime:
                    expression.Value = GetDateTimeValue(expression.Value);
                    return;
                case PropertyDataType.String:
                case PropertyDataType.Long:
                    return;
                default:
                    throw new NotSupportedException($"Error while preparing value for search expression with type {expression.DataType} and value {expression.Value}");
            }
        }

        private static double GetDoubleValue(object objectValue)
        {
            if (objectValue is double value) return value;
            // Invariant culture is tried first, then ru-RU, whose decimal separator is a comma.
            // For example, "3.5" parses in the first attempt, "3,5" fails there and becomes 3.5 in
            // the second, and a JSON integer 5 arrives as a long and becomes 5.0. Exponent,
            // thousands separators and surrounding whitespace are not allowed, so "1e3" throws.
            if (double.TryParse(objectValue.ToString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out double doubleValue))
                return doubleValue;
            if (double.TryParse(objectValue.ToString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, new CultureInfo("ru-RU"), out doubleValue))
                return doubleValue;
            throw new ArgumentException("Incorrect double value");
        }
        private static bool GetBoolValue(object objectValue)
        {
            if (objectValue is bool value)
                return value.Equals(true);
            // bool.TryParse accepts "true" or "false" in any letter case, so "1" throws.
            if (bool.TryParse(objectValue.ToString(), out bool boolValue))
                return boolValue.Equals(true);
            throw new ArgumentException("Incorrect boolean value");
        }
        private static Guid GetGuidValue(object objectValue)
        {
            if (objectValue is Guid value) return value;
            if (Guid.TryParse(objectValue.ToString(), out Guid guid))
                return guid;
            throw new ArgumentException("Incorrect Guid value");
        }
        private static DateTime GetDateTimeValue(object objectValue)
        {
            if (objectValue is DateTime value) return value;
            // ru-RU is tried before invariant culture, so "03.04.2021" is read day-first as 3
            // April.
            if (DateTime.TryParse(objectValue.ToString(), new CultureInfo("ru-RU"), DateTimeStyles.None, out DateTime dateTime))
                return dateTime;
            if (DateTime.TryParse(objectValue.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                return dateTime;
            throw new ArgumentException("Incorrect DateTime value");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
