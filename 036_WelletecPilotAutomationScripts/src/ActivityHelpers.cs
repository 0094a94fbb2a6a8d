/*
 * Extension methods that read named parameters from an automation activity's Params dictionary and
 * convert them to the caller's type: a single value, a list, or a string-keyed dictionary of
 * lists. Each method treats enum and nullable-enum targets specially, parsing the stored value's
 * text case-insensitively, and otherwise keeps only values already of the requested type. When a
 * parameter is absent or unusable, each method writes a message under the parameter name into the
 * activity's Errors and returns a default or empty result, so callers can read every parameter
 * first and check Errors afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.AutomationScripts
{
    public static class ActivityHelpers
    {
        /// <summary>
        /// Возвращает значение параметра с указанным именем.
        /// </summary>
        /// <typeparam name="T">Тип значения параметра.</typeparam>
        /// <param name="activity">Экземпляр действия.</param>
        /// <param name="name">Имя параметра.</param>
        public static T GetValue<T>(this IAutomationActivity activity, string name)
        {
            object value;
            if (activity.Params.TryGetValue(name, out value))
            {
                Type paramType = typeof (T);
                // For T such as Color? the underlying Color is used for parsing, and the boxed
                // Color result still casts to Color?.
                Type nullable = Nullable.GetUnderlyingType(paramType);
                if (nullable != null && nullable.IsEnum)
                    paramType = nullable;
                if (paramType.IsEnum)
                {
                    // A null value for an enum target returns default (null for a nullable enum)
                    // without recording an error; null for any other T fails the is-check below
                    // and is recorded.
                    if (value == null)
                        return default(T);
                    try
                    {
                        // Parsing goes through ToString, so a stored "red" or a boxed Color.Red
                        // both yield Color.Red; text matching no name falls through to the type
                        // check.
                        return (T) Enum.Parse(paramType, value.ToString(), true);
                    }
                    catch (ArgumentException)
                    {
                    }
                }

                if (value is T)
                {
                    return (T) value;
                }
            }

            // Reached when the name is absent or the value is neither parseable nor of type T; one
            // message covers both, and the indexer overwrites an earlier entry rather than
            // throwing.
            activity.Errors[name] = $"Activity error - missed parameter '{name}'.";
            return default(T);
        }

        /// <summary>
        /// Возвращает коллекцию значений параметра с указанным именем.
        /// </summary>
        /// <typeparam name="T">Тип значений параметра.</typeparam>
        /// <param name="activity">Экземпляр действия.</param>
        /// <param name="name">Имя параметра.</param>
        public static List<T> GetCollectionOf<T>(this IAutomationActivity activity, string name)
        {
            object value;
            if (activity.Params.TryGetValue(name, out value))
            {
                // Only values whose runtime type is generic pass, such as List<object>; an array
                // like string[] is not a generic type and is reported as missing.
                if (value != null && value.GetType().IsGenericType)
                {
                    var collection = value as IEnumerable;
                    if (collection != null)
                    {
                        Type paramType = typeof (T);
                        Type nullable = Nullable.GetUnderlyingType(paramType);
                        if (nullable != null && nullable.IsEnum)
                            paramType = nullable;
                        if (paramType.IsEnum)
                        {
                            var enumCollection = new List<T>();
                            // Unlike GetValue, a parse failure here is not caught and propagates
                            // to the caller.
                            foreach (var item in collection)
                            {
                                if (item == null)
                                    enumCollection.Add(default(T));
                                else
                                    enumCollection.Add((T) Enum.Parse(paramType, item.ToString(), true));
                            }
                            return enumCollection;
                        }
                        // OfType drops nulls and items of other types: List<object>{1, "a", 2}
                        // with T = int gives [1, 2].
                        return collection.OfType<T>().ToList();
                    }
                }
            }

            activity.Errors[name] = $"Activity error - missed parameter '{name}'.";
            return new List<T>();
        }

        /// <summary>
        /// Возвращает Dictionary с указанным именем.
        /// </summary>
        /// <param name="activity">Экземпляр действия.</param>
        /// <param name="name">Имя параметра.</param>
        /// <typeparam name="V">Тип значений параметра.</typeparam>
        public static Dictionary<string, List<V>> GetSetOf<V>(this IAutomationActivity activity, string name)
        {
            object value;
            if (activity.Params.TryGetValue(name, out value))
            {
                var type = value?.GetType() ?? typeof (object);
                // The runtime type must be a closed Dictionary<,> itself; a Hashtable or a class
                // derived from Dictionary is treated as missing.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof (Dictionary<,>))
                {
                    var tables = value as IDictionary;
                    if (tables != null)
                    {
                        var dict = new Dictionary<string, List<V>>();
                        foreach (var key in tables.Keys)
                        {
                            // An entry whose value is not an IList still keeps its key, mapped to
                            // an empty list.
                            var tableValues = tables[key] as IList;
                            if (tableValues != null)
                            {
                                var tableValuesList = new List<V>();
                                Type paramType = typeof (V);
                                Type nullable = Nullable.GetUnderlyingType(paramType);
                                if (nullable != null && nullable.IsEnum)
                                    paramType = nullable;
                                if (paramType.IsEnum)
                                {
                                    foreach (var tableVal in tableValues)
                                    {
                                        if (tableVal == null)
                                            tableValuesList.Add(default(V));
                                        else
                                            tableValuesList.Add((V) Enum.Parse(paramType, tableVal.ToString(), true));
                                    }
                                    // Keys are stored by their ToString text, so two source keys
                                    // with equal text make Add throw.
                                    dict.Add(key.ToString(), tableValuesList);
                                }
                                else
                                    dict.Add(key.ToString(), tableValues.OfType<V>().ToList());
                            }
                            else
                                dict.Add(key.ToString(), new List<V>());
                        }
                        return dict;
                    }
                }
            }

            activity.Errors[name] = $"Activity error - missed parameter '{name}'.";
            return new Dictionary<string, List<V>>();
        }
    }
}
