/*
 * Turns element property sets into rows of the SQLite search index, sending each value to the
 * IndexWriter overload that matches its runtime type. Fill walks every set and every property in
 * it. The first FillProperty overload decides whether a value counts as empty, and for null values
 * it asks the optional types cache which typed placeholders to write. The second overload does the
 * type dispatch. A value whose type cannot be stored raises NotSupportedException, and since
 * nothing here catches it, the element's remaining properties are not written.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Bim.Search.Indexer
{
    public static class IndexWriterExtensions
    {
        public static void Fill(this IndexWriter writer, Guid elementId, IReadOnlyCollection<ElementPropertySet> propertyList, IIfcPropertiesTypesCache propertiesTypesCache)
        {
            foreach (var propertySet in propertyList)
            {
                // Null sets, and sets whose Properties array is null, are skipped without writing
                // anything.
                if (propertySet?.Properties == null)
                    continue;
                foreach (var dProperty in propertySet.Properties)
                {
                    // The data type passed here is the enum default. IndexWriter reads only the
                    // Name and CategoryName of this object.
                    var searchProperty = new ModelSearchProperty(dProperty.Name, propertySet.Name, default(PropertyDataType));
                    FillProperty(writer, elementId, searchProperty, dProperty.Value, propertiesTypesCache);
                }
            }
        }

        /// <summary>
        /// Sets the isEmpty flag and resolves null values. A null value with no cache writes
        /// nothing at all. With a cache, each type recorded for this category and name gets a
        /// zero-like placeholder flagged empty. For example, cached types {string, double} yield
        /// one empty-string row and one 0.0 row. If the cache knows no types, the null value itself
        /// is passed on flagged empty and ends as an unknown-type row. An empty string is flagged
        /// empty, and every other value is written with isEmpty false.
        /// </summary>
        private static void FillProperty(IndexWriter writer, Guid elementId, ModelSearchProperty searchProperty, DValue propertyValue, IIfcPropertiesTypesCache propertiesTypesCache)
        {
            if (propertyValue.Value == null)
            {
                if (propertiesTypesCache != null)
                {
                    var types = propertiesTypesCache.GetTypes(searchProperty.CategoryName, searchProperty.Name);
                    if (types != null)
                    {
                        foreach (var type in types)
                        {
                            var value = GetDefaultValue(type);
                            if (value.Value == null)
                            {
                                // GetDefaultValue returns a null Value for any type it has no
                                // placeholder for, so such a cached type stops indexing here.
                                throw new NotSupportedException($"Indexing of property {searchProperty} with value {propertyValue}");
                            }
                            FillProperty(writer, elementId, searchProperty, value, true);
                        }
                    }
                    else
                    {
                        FillProperty(writer, elementId, searchProperty, propertyValue, true);
                    }
                }

                return;
            }

            var stringValue = propertyValue.Value as string;
            if (stringValue != null && string.IsNullOrEmpty(stringValue))
            {
                FillProperty(writer, elementId, searchProperty, propertyValue, true);
                return;
            }

            FillProperty(writer, elementId, searchProperty, propertyValue, false);
        }

        /// <summary>
        /// Dispatches on the exact boxed runtime type, trying string, long, double, DateTime,
        /// decimal, Guid and bool in that order. A boxed int matches none of these. Arrays are
        /// considered only after all scalar checks fail. A null Value with no populated array
        /// becomes an unknown-type row, and that row takes no isEmpty flag.
        /// </summary>
        private static void FillProperty(IndexWriter writer, Guid elementId, ModelSearchProperty searchProperty, DValue propertyValue, bool isEmpty)
        {
            var stringValue = propertyValue.Value as string;
            if (stringValue != null)
            {
                writer.AddValue(elementId, searchProperty, stringValue, isEmpty);
                return;
            }

            if (propertyValue.Value is long)
            {
                var value = (long) propertyValue.Value;
                writer.AddValue(elementId, searchProperty, value, isEmpty);
                return;
            }

            if (propertyValue.Value is double)
            {
                var value = (double) propertyValue.Value;
                // Doubles are rounded to four decimals before they are stored, so 2.718281 is
                // stored as 2.7183 and searches compare against the rounded value.
                var roundValue = Math.Round(value, 4);
                writer.AddValue(elementId, searchProperty, roundValue, isEmpty);
                return;
            }

            if (propertyValue.Value is DateTime)
            {
                var value = (DateTime) propertyValue.Value;
                writer.AddValue(elementId, searchProperty, value, isEmpty);
                return;
            }

            if (propertyValue.Value is decimal)
            {
                var value = (decimal) propertyValue.Value;
                // Decimals have no column of their own and go into the double column. They are not
                // given the four-decimal rounding that doubles get.
                writer.AddValue(elementId, searchProperty, Convert.ToDouble(value), isEmpty);
                return;
            }

            if (propertyValue.Value is Guid)
            {
                var value = (Guid) propertyValue.Value;
                writer.AddValue(elementId, searchProperty, value, isEmpty);
                return;
            }

            if (propertyValue.Value is bool)
            {
                var value = (bool) propertyValue.Value;
                writer.AddValue(elementId, searchProperty, value, isEmpty);
                return;
            }

            //FillArrayProperty
            if (propertyValue.IsArray)
            {
                // ArrayValue wins when both arrays are set. Each element becomes its own row,
                // always with isEmpty false, so an empty array writes no rows. If both arrays are
                // null, control falls through to the null check below.
                if (propertyValue.ArrayValue != null)
                {
                    foreach (var value in propertyValue.ArrayValue)
                    {
                        writer.AddValue(elementId, searchProperty, value, false);
                    }
                    return;
                }
                if (propertyValue.ArrayIntValue != null)
                {
                    foreach (var value in propertyValue.ArrayIntValue)
                    {
                        writer.AddValue(elementId, searchProperty, value, false);
                    }
                    return;
                }
            }

            if (propertyValue.Value == null)
            {
                writer.AddUnknownTypeValue(elementId, searchProperty);
                return;
            }

            // Reached for a non-null value of a type not handled above when no array rows were
            // written.
            throw new NotSupportedException($"Indexing of property {searchProperty} with value {propertyValue}");
        }

        /// <summary>
        /// Maps a cached .NET type to a zero-like placeholder: empty string, 0L, 0.0, default
        /// DateTime (0 ticks), decimal zero, empty Guid or false. Any other type gives a DValue
        /// whose Value is null, and the caller treats that as unsupported.
        /// </summary>
        private static DValue GetDefaultValue(Type valueType)
        {
            var value = new DValue();
            switch (valueType)
            {
                case Type _ when valueType == typeof(string):
                    value.Value = string.Empty;
                    break;
                case Type _ when valueType == typeof(long):
                    value.Value = 0L;
                    break;
                case Type _ when valueType == typeof(double):
                    value.Value = 0.0d;
                    break;
                case Type _ when valueType == typeof(DateTime):
                    value.Value = default(DateTime);
                    break;
                case Type _ when valueType == typeof(decimal):
                    value.Value = decimal.Zero;
                    break;
                case Type _ when valueType == typeof(Guid):
                    value.Value = default(Guid);
                    break;
                case Type _ when valueType == typeof(bool):
                    value.Value = false;
                    break;
                default:
                    value.Value = null;
                    break;
            }

            return value;
        }
    }
}
