/*
 * Turns an attribute name into a typed search field. Each method puts a type code in front of the
 * name through AttributeFieldTypePrefixes, builds the matching SDK field on the prefixed name and
 * wraps it in the ClientCore field type. Every call makes new objects. The returned fields produce
 * ISearchTerm values that QueryBuilderFactory appends to a query.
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
            var name = AttributeFieldTypePrefixes.Add("t", attributeName);
            return new StringField(new Welletec.Pilot.SDK.Search.Fields.StringField(name));
        }

        public static DateTimeField DateTime(string attributeName)
        {
            var name = AttributeFieldTypePrefixes.Add("s", attributeName);
            return new DateTimeField(new Welletec.Pilot.SDK.Search.Fields.DateTimeField(name));
        }

        public static DoubleField Double(string attributeName)
        {
            var name = AttributeFieldTypePrefixes.Add("d", attributeName);
            return new DoubleField(new Welletec.Pilot.SDK.Search.Fields.DoubleField(name));
        }

        public static Int64Field Integer(string attributeName)
        {
            var name = AttributeFieldTypePrefixes.Add("i64", attributeName);
            return new Int64Field(new Welletec.Pilot.SDK.Search.Fields.Int64Field(name));
        }

        /// <summary>
        /// Unlike every other factory here, the SDK field gets FieldComparerType.OrgUnitTitle, yet
        /// callers still see the plain Int32Field API.
        /// </summary>
        public static Int32Field OrgUnit(string attributeName)
        {
            var name = AttributeFieldTypePrefixes.Add("i32", attributeName);
            return new Int32Field(new Welletec.Pilot.SDK.Search.Fields.Int32Field(name, FieldComparerType.OrgUnitTitle));
        }

        /// <summary>
        /// Passes the same prefix code as DateTime but builds a UserStateIdField, which is handed
        /// out through the GuidField wrapper.
        /// </summary>
        public static GuidField State(string attributeName)
        {
            var name = AttributeFieldTypePrefixes.Add("s", attributeName);
            return new GuidField(new Welletec.Pilot.SDK.Search.Fields.UserStateIdField(name));
        }

        /// <summary>
        /// Passes the same prefix code as Integer and returns the Int64-backed bool wrapper; the
        /// BoolField return type hides which encoding is used.
        /// </summary>
        public static BoolField Bool(string attributeName)
        {
            var name = AttributeFieldTypePrefixes.Add("i64", attributeName);
            return new BoolAsInt64Field(new Welletec.Pilot.SDK.Search.Fields.BoolAsInt64Field(name));
        }
    }
}
