/*
 * Reads typed values out of an automation entity's Params dictionary, as used by the cached
 * activity properties. Each helper looks the key up and returns default or an empty result when
 * the key is absent or the value has the wrong shape. Enum targets, plain or nullable, are built
 * with case-insensitive Enum.Parse on each item's ToString. Any other target type is kept only if
 * the value already has that runtime type.
 */
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.AutomationScripts
{
    public static class AutomationEntityHelpers
    {
        public static T GetValue<T>(this IAutomationEntity entity, string name)
        {
            if (entity.Params.TryGetValue(name, out var val))
            {
                var type = typeof(T);
                // Nullable.GetUnderlyingType is non-null only for Nullable<X>, so a requested
                // TEnum? is parsed as TEnum and boxed back into T.
                var nullable = Nullable.GetUnderlyingType(type);
                if(nullable != null && nullable.IsEnum)
                {
                    type = nullable;
                }
                if (type.IsEnum)
                {
                    // A null enum value gives default(T): null for a nullable enum, the zero value
                    // for a plain one.
                    if (val == null)
                        return default(T);
                    // Parsing accepts any casing and numeric strings; a name matching no member
                    // makes Enum.Parse throw, and the exception reaches the caller.
                    return (T)Enum.Parse(type, val.ToString(), true);
                }
                // No conversion is attempted: a boxed long read as int fails this test, and the
                // method returns 0.
                if(val is T t)
                {
                    return t;
                }
            }

            return default(T);
        }

        public static List<T> GetCollectionOf<T>(this IAutomationEntity entity, string name)
        {
            if (entity.Params.TryGetValue(name, out var val))
            {
                // The runtime type must be generic, so a List<object> qualifies, while an array
                // such as string[] does not and yields an empty list.
                if (val.GetType().IsGenericType && val is System.Collections.IEnumerable collection)
                {
                    var type = typeof(T);
                    var nullable = Nullable.GetUnderlyingType(type);
                    if (nullable != null && nullable.IsEnum)
                    {
                        type = nullable;
                    }
                    if (type.IsEnum)
                    {
                        var res = new List<T>();
                        foreach (var item in collection)
                        {
                            if (item == null)
                                res.Add(default(T));
                            else
                                res.Add((T)Enum.Parse(type, item.ToString(), true));
                        }
                        return res;
                    }
                    // Items not of type T, including nulls, are dropped silently, so the result
                    // can be shorter than the source.
                    return collection.OfType<T>().ToList();
                }
            }
            return new List<T>();
        }
        public static Dictionary<string,List<V>> GetSetOf<V>(this IAutomationEntity entity, string name)
        {
            if (entity.Params.TryGetValue(name, out var val))
            {
                var type = val.GetType();
                // Only a value whose runtime type is Dictionary<,> is read; other IDictionary
                // implementations fall through to the empty result.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>) && val is System.Collections.IDictionary dict)
                {
                    var result = new Dictionary<string, List<V>>();
                    foreach (var key in dict.Keys)
                    {
                        var lst = dict[key];
                        // A key whose value is not an IList still appears in the result, mapped to
                        // an empty list.
                        if (lst is System.Collections.IList list)
                        {
                            var res = new List<V>();
                            var val_type = typeof(V);
                            var nullable = Nullable.GetUnderlyingType(val_type);
                            if (nullable != null && nullable.IsEnum)
                            {
                                val_type = nullable;
                            }
                            if (val_type.IsEnum)
                            {
                                foreach (var item in list)
                                {
                                    if (item == null)
                                        res.Add(default(V));
                                    else
                                        res.Add((V)Enum.Parse(val_type, item.ToString(), true));
                                }
                                // Keys are stored in their ToString form, so an enum or numeric
                                // key becomes its text.
                                result.Add(key.ToString(), res);
                            }
                            else
                            {
                                result.Add(key.ToString(), list.OfType<V>().ToList());
                            }
                        }
                        else
                        {
                            result.Add(key.ToString(), new List<V>());
                        }
                    }
                    return result;
                }
            }
            return new Dictionary<string, List<V>>();
        }
    }
}
