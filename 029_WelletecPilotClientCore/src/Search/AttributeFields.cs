/*
 * Builds typed search fields for object attributes. Each method passes a type prefix and the
 * attribute name to AttributeFieldTypePrefixes.Add, wraps the returned name in the matching SDK
 * field, and wraps that in the client field type. DateTime and State share the "s" prefix, and
 * Integer and Bool share "i64".
 */
using Welletec.Pilot.ClientCore.Search.Fields;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.ClientCore.Search
{
    public static class AttributeFields
    {
        public static StringField String(string attributeName)
        {
            return new StringField(new SDK.Search.Fields.StringField(AttributeFieldTypePrefixes.Add("t", attributeName)));
        }

        public static DateTimeField DateTime(string attributeName)
        {
            return new DateTimeField(new SDK.Search.Fields.DateTimeField(AttributeFieldTypePrefixes.Add("s", attributeName)));
        }

        public static DoubleField Double(string attributeName)
        {
            return new DoubleField(new SDK.Search.Fields.DoubleField(AttributeFieldTypePrefixes.Add("d", attributeName)));
        }

        public static Int64Field Integer(string attributeName)
        {
            return new Int64Field(new SDK.Search.Fields.Int64Field(AttributeFieldTypePrefixes.Add("i64", attributeName)));
        }

        /// <summary>
        /// This is the only method here that also gives its SDK field a comparer, NumericSorting.
        /// </summary>
        public static Int32Field OrgUnit(string attributeName)
        {
            return new Int32Field(new SDK.Search.Fields.Int32Field(AttributeFieldTypePrefixes.Add("i32", attributeName), FieldComparerType.NumericSorting));
        }

        public static GuidField State(string attributeName)
        {
            return new GuidField(new SDK.Search.Fields.UserStateIdField(AttributeFieldTypePrefixes.Add("s", attributeName)));
        }

        /// <summary>
        /// The declared result is BoolField, but the value returned is a BoolAsInt64Field, so the
        /// boolean is searched through an Int64 field.
        /// </summary>
        public static BoolField Bool(string attributeName)
        {
            return new BoolAsInt64Field(new SDK.Search.Fields.BoolAsInt64Field(AttributeFieldTypePrefixes.Add("i64", attributeName)));
        }
    }
}
