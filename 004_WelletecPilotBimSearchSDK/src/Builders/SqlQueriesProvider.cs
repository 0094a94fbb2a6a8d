using System;
using System.Globalization;
using System.Text;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.Bim.Search.SDK.Builders
{
    /// <summary>
    /// Builds the query of one search condition over the index database that the search indexer
    /// writes (element_ids, names, categories, property_values with one typed column a row). Every
    /// query selects element_guid, so SearchSetQueryBuilder can join them with INTERSECT and UNION
    /// ALL.
    /// The query text is all that ModelPartSearchIndexReader.Search takes: it binds each Guid
    /// written as @ and 32 hex digits as a parameter. Other values never enter the text as given:
    /// names and strings go in as hex blob literals cast to text, numbers and dates as invariant
    /// numbers of their typed value.
    /// </summary>
    public static class SqlQueriesProvider
    {
        private const string PropertyRows =
            "SELECT e.element_guid AS element_guid FROM property_values pv " +
            "JOIN element_ids e ON pv.element_id = e.id " +
            "JOIN names n ON pv.name_id = n.id " +
            "JOIN categories c ON pv.category_id = c.id ";

        public static string EqualStringQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"lower(pv.string) = lower({Text(StringValue(expression))})");

        public static string NotEqualStringQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"lower(pv.string) <> lower({Text(StringValue(expression))})");

        public static string ContainsStringQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"instr(lower(pv.string), lower({Text(StringValue(expression))})) > 0");

        public static string NotContainsStringQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"instr(lower(pv.string), lower({Text(StringValue(expression))})) = 0");

        /// <summary>
        /// * stands for any text and ? for one character.
        /// </summary>
        public static string WildCardStringQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.string GLOB {Text(StringValue(expression))}");

        /// <summary>
        /// Needs the REGEXP function of the regex extension that the index reader loads.
        /// </summary>
        public static string RegexpStringQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.string REGEXP {Text(StringValue(expression))}");

        public static string EqualGuidQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.guid = {GuidParameter(expression)}");

        public static string NotEqualGuidQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.guid <> {GuidParameter(expression)}");

        public static string EqualBooleanQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.boolean = {BooleanValue(expression)}");

        public static string NotEqualBooleanQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.boolean <> {BooleanValue(expression)}");

        public static string EqualDoubleQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.double = {DoubleValue(expression)}");

        public static string NotEqualDoubleQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.double <> {DoubleValue(expression)}");

        public static string LessOrEqualDoubleQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.double <= {DoubleValue(expression)}");

        public static string GreaterOrEqualDoubleQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.double >= {DoubleValue(expression)}");

        public static string LessDoubleQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.double < {DoubleValue(expression)}");

        public static string GreaterDoubleQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.double > {DoubleValue(expression)}");

        public static string EqualLongQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.long = {LongValue(expression)}");

        public static string NotEqualLongQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.long <> {LongValue(expression)}");

        public static string LessOrEqualLongQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.long <= {LongValue(expression)}");

        public static string GreaterOrEqualLongQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.long >= {LongValue(expression)}");

        public static string LessLongQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.long < {LongValue(expression)}");

        public static string GreaterLongQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.long > {LongValue(expression)}");

        /// <summary>
        /// Dates are indexed as ticks.
        /// </summary>
        public static string EqualDateTimeQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.datetime = {DateTimeValue(expression)}");

        public static string NotEqualDateTimeQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.datetime <> {DateTimeValue(expression)}");

        public static string LessOrEqualDateTimeQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.datetime <= {DateTimeValue(expression)}");

        public static string GreaterOrEqualDateTimeQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.datetime >= {DateTimeValue(expression)}");

        public static string LessDateTimeQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.datetime < {DateTimeValue(expression)}");

        public static string GreaterDateTimeQuery(SearchSetExpressionState expression) =>
            ValueQuery(expression, $"pv.datetime > {DateTimeValue(expression)}");

        /// <summary>
        /// Elements that carry the property, with a value or empty.
        /// </summary>
        public static string DefineQuery(SearchSetExpressionState expression) =>
            PropertyRows + "WHERE " + PropertyCondition(expression);

        /// <summary>
        /// Elements of the index that do not carry the property at all.
        /// </summary>
        public static string NotDefineQuery(SearchSetExpressionState expression) =>
            "SELECT element_guid FROM element_ids WHERE id NOT IN (" +
            "SELECT pv.element_id FROM property_values pv " +
            "JOIN names n ON pv.name_id = n.id " +
            "JOIN categories c ON pv.category_id = c.id " +
            "WHERE " + PropertyCondition(expression) + ") ";

        public static string IsEmptyValueQuery(SearchSetExpressionState expression) =>
            PropertyRows + "WHERE " + PropertyCondition(expression) + " AND pv.is_empty = 1 ";

        public static string IsNotEmptyValueQuery(SearchSetExpressionState expression) =>
            PropertyRows + "WHERE " + PropertyCondition(expression) + " AND pv.is_empty = 0 ";

        /// <summary>
        /// Rows of the property holding a real value (not an empty-flagged one) that meet the
        /// condition.
        /// </summary>
        private static string ValueQuery(SearchSetExpressionState expression, string valueCondition)
        {
            return PropertyRows + "WHERE " + PropertyCondition(expression) + " AND pv.is_empty = 0 AND " + valueCondition + " ";
        }

        /// <summary>
        /// The property is found by its name, and by its category when the expression names one.
        /// </summary>
        private static string PropertyCondition(SearchSetExpressionState expression)
        {
            var condition = $"n.name = {Text(expression.Field)}";
            if (!string.IsNullOrEmpty(expression.Category))
                condition += $" AND c.category = {Text(expression.Category)}";
            return condition;
        }

        /// <summary>
        /// Text as a hex blob literal cast to text: X'..' holds hex digits only.
        /// </summary>
        private static string Text(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            return bytes.Length == 0 ? "''" : $"CAST(X'{Convert.ToHexString(bytes)}' AS TEXT)";
        }

        private static string StringValue(SearchSetExpressionState expression) =>
            Convert.ToString(expression.Value, CultureInfo.InvariantCulture);

        /// <summary>
        /// The index reader binds @ followed by the 32 hex digits of a Guid as that Guid.
        /// </summary>
        private static string GuidParameter(SearchSetExpressionState expression)
        {
            var guid = expression.Value is Guid value ? value : Guid.Parse(Convert.ToString(expression.Value, CultureInfo.InvariantCulture));
            return "@" + guid.ToString("N");
        }

        private static string BooleanValue(SearchSetExpressionState expression) =>
            Convert.ToBoolean(expression.Value, CultureInfo.InvariantCulture) ? "1" : "0";

        /// <summary>
        /// Rounded like the indexer rounds stored doubles.
        /// </summary>
        private static string DoubleValue(SearchSetExpressionState expression) =>
            Math.Round(Convert.ToDouble(expression.Value, CultureInfo.InvariantCulture), 4).ToString("R", CultureInfo.InvariantCulture);

        private static string LongValue(SearchSetExpressionState expression) =>
            Convert.ToInt64(expression.Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

        private static string DateTimeValue(SearchSetExpressionState expression) =>
            Convert.ToDateTime(expression.Value, CultureInfo.InvariantCulture).Ticks.ToString(CultureInfo.InvariantCulture);
    }
}
