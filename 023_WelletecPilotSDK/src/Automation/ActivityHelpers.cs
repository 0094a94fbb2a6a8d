/*
 * Reads typed parameters from an activity's Params: a single value, a list, or a string-keyed
 * dictionary of lists. For enum targets, including nullable enums, each reader parses the stored
 * value's text case-insensitively. Any other value is kept only if it already has the requested
 * type. When a parameter is absent or has the wrong shape, the reader writes a missed-parameter
 * message into activity.Errors under that name, replacing any earlier entry. It then returns a
 * default: default(T), an empty list, or an empty dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.SDK.Automation
{
    public static class ActivityHelpers
    {
        public static T GetValue<T>(this IAutomationActivity activity, string name)
        {
            if (activity.Params.TryGetValue(name, out var value))
            {
                var type = typeof(T);
                // For T = TargetType?, underlyingType is TargetType, so parsing yields a boxed
                // TargetType that the cast to T unboxes as TargetType?.
                var underlyingType = Nullable.GetUnderlyingType(type);
                if (underlyingType != null && underlyingType.IsEnum)
                    type = underlyingType;

                if (type.IsEnum)
                {
                    // A stored null for an enum returns default (null for a nullable enum) and
                    // records no error, unlike a missing key.
                    if (value == null)
                        return default(T);

                    // Member names in any case and numeric strings both parse. Text that matches
                    // no member makes Enum.Parse throw ArgumentException instead of recording an
                    // error.
                    return (T)Enum.Parse(type, value.ToString(), true);
                }

                // Non-enum values are never converted: a boxed long read as int fails this test
                // and ends in the error path.
                if (value is T)
                    return (T)value;
            }

            activity.Errors[name] = $"{activity.GetType().Name} error - missed parameter '{name}'.";
            return default(T);
        }

        public static List<T> GetCollectionOf<T>(this IAutomationActivity activity, string name)
        {
            // A key that exists with a null value falls through to the error.
            if (activity.Params.TryGetValue(name, out var value) && value != null && value.GetType().IsGenericType)
            {
                // Only generic collections reach this point, so a string[] fails the IsGenericType
                // test and is reported as missing even though it is enumerable.
                if (value is IEnumerable enumerable)
                {
                    var type = typeof(T);
                    var underlyingType = Nullable.GetUnderlyingType(type);
                    if (underlyingType != null && underlyingType.IsEnum)
                        type = underlyingType;
                    
                    if (type.IsEnum)
                    {
                        var enumList = new List<T>();
                        foreach (var obj in enumerable)
                        {
                            if (obj == null)
                                enumList.Add(default(T));
                            else
                                enumList.Add((T)Enum.Parse(type, obj.ToString(), true));
                        }

                        return enumList;
                    }

                    // OfType silently drops nulls and elements of other types: a List<object>
                    // holding "a", 5 and null yields just ["a"] for T = string.
                    return enumerable.OfType<T>().ToList();
                }
            }

            activity.Errors[name] = $"{activity.GetType().Name} error - missed parameter '{name}'.";
            return new List<T>();
        }

        public static Dictionary<string, List<V>> GetSetOf<V>(this IAutomationActivity activity, string name)
        {
            if (activity.Params.TryGetValue(name, out var value) && value != null)
            {
                // As above, a null stored value falls through to the error.
                var type = value.GetType();
                // Only a Dictionary<,> with any key and value types is accepted. Other IDictionary
                // types, such as Hashtable, go to the error.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    if (value is IDictionary dictionary)
                    {
                        var result = new Dictionary<string, List<V>>();
                        foreach (var key in dictionary.Keys)
                        {
                            // A value that is not an IList still keeps its key, mapped to an empty
                            // list, and no error is recorded.
                            if (!(dictionary[key] is IList list))
                            {
                                result.Add(key.ToString(), new List<V>());
                                continue;
                            }
                            var resultInner = new List<V>();

                            var typeInner = typeof(V);
                            var underlyingTypeInner = Nullable.GetUnderlyingType(typeInner);
                            if (underlyingTypeInner != null && underlyingTypeInner.IsEnum)
                                typeInner = underlyingTypeInner;

                            if (typeInner.IsEnum)
                            {
                                foreach (var obj in list)
                                {
                                    if (obj == null)
                                        resultInner.Add(default(V));
                                    else
                                        resultInner.Add((V)Enum.Parse(typeInner, obj.ToString(), true));
                                }
                                // Keys become text through ToString. Two keys with the same text,
                                // such as 1 and "1" in a Dictionary<object, object>, make Add
                                // throw ArgumentException.
                                result.Add(key.ToString(), resultInner);
                            }
                            else
                                result.Add(key.ToString(), list.OfType<V>().ToList());
                        }

                        return result;
                    }

                }
            }

            activity.Errors[name] = $"{activity.GetType().Name} error - missed parameter '{name}'.";
            return new Dictionary<string, List<V>>();
        }
    }

}
