/*
 * Json.NET contract resolver that adds an emptiness test to every collection-typed property and
 * keeps any should-serialize test the property already had.
 */
using System.Collections;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Welletec.Pilot.SDK.Common.WorkingDaysCalendar.Serializer
{
    /// <summary>
    /// Leaves empty collections out of the written JSON, as null ones are.
    /// </summary>
    public class IgnoreEmptyCollectionsResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Strings are IEnumerable of chars, so they are excluded and an empty string is still
            // written. Arrays, lists and dictionaries count as collections.
            if (property.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
            {
                var previous = property.ShouldSerialize;
                property.ShouldSerialize = instance =>
                {
                    if (previous != null && !previous(instance))
                        return false;
                    var value = property.ValueProvider.GetValue(instance) as IEnumerable;
                    // A null value is left to the serializer's own null handling. Otherwise one
                    // MoveNext tells empty from not: [] is left out, [3] is written.
                    return value == null || value.GetEnumerator().MoveNext();
                };
            }
            return property;
        }
    }
}
