/*
 * Client string field with exact-value, existence and contains-all terms, each built by the
 * wrapped SDK string field. ContainsAll is the odd one: its SDK result is wrapped in a
 * GroupingSearchTerm, which forwards the field name and Lucene text of the SDK term.
 */
using System;
using Welletec.Pilot.Client.Search.QueryBuilder.SearchTerms;

namespace Welletec.Pilot.Client.Search
{
    /// <summary>
    /// Yields string terms. E.g strings, characters/distance conditions
    /// </summary>
    public class StringField : IField<string>, IContainsAllField<string>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.StringField _stringField;

        /// <summary>
        /// Public so AttributeFields and FileFields, and other callers, can wrap an SDK string
        /// field built from any name.
        /// </summary>
        public StringField(Welletec.Pilot.SDK.Search.Fields.StringField stringField)
        {
            if (stringField == null)
            {
                throw new ArgumentNullException(nameof(stringField));
            }

            _stringField = stringField;
        }

        public ISearchTerm Be(string value)
        {
            return new SimpleSearchTerm(_stringField.Be(value));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_stringField.FieldName));
        }

        public ISearchTerm ContainsAll(params string[] values)
        {
            // A GroupingSearchTerm is used here instead of a SimpleSearchTerm, so the result keeps
            // the SDK term's own Lucene text.
            return new GroupingSearchTerm(_stringField.ContainsAll(values));
        }
    }
}
