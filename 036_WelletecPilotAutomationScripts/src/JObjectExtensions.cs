/*
 * Turns a parsed JSON object into a plain nested dictionary, and both methods return null for a
 * null input. ToDictionary recurses, replacing nested JSON objects with dictionaries and arrays
 * with lists through ToPlainValue. ToDictionary<T> keeps only object-valued or null entries and
 * converts each to T.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.AutomationScripts
{
    public static class JObjectExtensions
    {
        public static IDictionary<string, object> ToDictionary(this JObject @object)
        {
            if (@object == null)
            {
                return null;
            }

            // ToObject leaves scalars as CLR values but nested objects and arrays as JObject and
            // JArray tokens, which the two key lists below pick out.
            var result = @object.ToObject<Dictionary<string, object>>();
            // Keys are gathered with ToList before any assignment, since replacing values while
            // enumerating the dictionary would throw. Null values join this list and stay null,
            // because ToDictionary on a null JObject returns null.
            var jObjects = result
                            .Select(r => new { key = r.Key, value = r.Value })
                            .Where(a => a.value == null || a.value.GetType() == typeof(JObject))
                            .Select(a => a.key)
                            .ToList();
            var jArrays = result
                            .Select(r => new { key = r.Key, value = r.Value })
                            .Where(a => a.value?.GetType() == typeof(JArray))
                            .Select(a => a.key)
                            .ToList();

            // Each array item is converted by kind: objects to dictionaries, arrays to lists, scalars to values.
            jArrays.ForEach(key => result[key] = ((JArray)result[key]).Select(x => ToPlainValue(x)).ToList());
            // For {"a":1,"b":{"c":[2,{"d":3}]}} the result holds a = 1 as a long and b = a
            // dictionary whose c is a list of 2 and a dictionary with d = 3.
            jObjects.ForEach(key => result[key] = (result[key] as JObject).ToDictionary());

            return result;
        }

        public static IDictionary<string, T> ToDictionary<T>(this JObject @object)
        {
            if (@object == null)
            {
                return null;
            }

            var result = new Dictionary<string, T>();
            var midResult = @object.ToObject<Dictionary<string, object>>();
            // Scalar and array values are dropped here; a null value gives default(T), which is
            // null for a class T.
            var jObjects = midResult
                            .Select(r => new { key = r.Key, value = r.Value })
                            .Where(a => a.value == null || a.value.GetType() == typeof(JObject))
                            .Select(a => a.key)
                            .ToList();
            // с JArray не работает ToObject, оставляем итоговыми - JObject
            jObjects.ForEach(key => result.Add(key, midResult[key] is JObject jo ? jo.ToObject<T>() : default(T)));

            return result;
        }

        /// <summary>
        /// Converts one array item: a JValue yields its underlying value, and any other token kind
        /// is returned as the token itself.
        /// </summary>
        private static object ToPlainValue(JToken token)
        {
            switch (token)
            {
                case JObject jo: return jo.ToDictionary();
                case JArray ja: return ja.Select(x => ToPlainValue(x)).ToList();
                case JValue jv: return jv.Value;
                default: return token;
            }
        }
    }
}
