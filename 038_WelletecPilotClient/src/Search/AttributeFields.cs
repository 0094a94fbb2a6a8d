/*
 * Factory methods that turn an attribute name into a typed client search field. Each one passes a
 * short type code and the name to AttributeFieldTypePrefixes.Add, and builds the matching SDK
 * field from the name that call returns. It then wraps that field in the client field type, whose
 * methods produce the search terms.
 */
using System;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.Client.Search
{
    public static class AttributeFields
    {
        public static StringField String(string attributeName)
        {
            return new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField(AttributeFieldTypePrefixes.Add("t", attributeName)));
        }

        public static DateTimeField DateTime(string attributeName)
        {
            return new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField(AttributeFieldTypePrefixes.Add("s", attributeName)));
        }

        public static DoubleField Double(string attributeName)
        {
            return new DoubleField(new Welletec.Pilot.SDK.Search.Fields.DoubleField(AttributeFieldTypePrefixes.Add("d", attributeName)));
        }

        public static Int64Field Integer(string attributeName)
        {
            return new Int64Field(new Welletec.Pilot.SDK.Search.Fields.Int64Field(AttributeFieldTypePrefixes.Add("i64", attributeName)));
        }

        public static Int32Field OrgUnit(string attributeName)
        {
            // OrgUnit attributes use the "i32" code and a 32-bit field, so the result supports
            // exact, range, any-of and existence terms on int values.
            return new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field(AttributeFieldTypePrefixes.Add("i32", attributeName)));
        }

        public static GuidField State(string attributeName)
        {
            // Uses the same "s" code as DateTime, but wraps an SDK UserStateIdField in a
            // GuidField, so state values are given as Guids.
            return new GuidField(new Welletec.Pilot.SDK.Search.Fields.UserStateIdField(AttributeFieldTypePrefixes.Add("s", attributeName)));
        }
    }
}
