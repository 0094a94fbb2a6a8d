using System;
using System.Globalization;
using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Name and comparer of an index field. Numbers are written with the prefixes the search side's
    /// query parser reads to match numeric index terms: "&amp;#32;" for Int32, "&amp;#64;" for Int64 and
    /// "&amp;#d;" for Double. Without a prefix a number is searched as plain text and finds nothing.
    /// </summary>
    public abstract class FieldBase : INamedField
    {
        private const string INT_32_PREFIX = "&#32;";
        private const string INT_64_PREFIX = "&#64;";
        private const string DOUBLE_PREFIX = "&#d;";

        protected FieldBase(string fieldName, FieldComparerType comparerType)
        {
            if (string.IsNullOrEmpty(fieldName))
                throw new ArgumentNullException(nameof(fieldName));

            FieldName = fieldName;
            ComparerType = comparerType;
        }

        public string FieldName { get; }

        public FieldComparerType ComparerType { get; }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(FieldName);
        }

        protected static string Int32Value(int value)
        {
            return INT_32_PREFIX + value.ToString(CultureInfo.InvariantCulture);
        }

        protected static string Int64Value(long value)
        {
            return INT_64_PREFIX + value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The parser reads doubles in the invariant culture, so they are written in it too; "R"
        /// keeps every digit.
        /// </summary>
        protected static string DoubleValue(double value)
        {
            return DOUBLE_PREFIX + value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
