/*
 * Adapts the SDK string field to the client-side field interfaces. Each method asks the wrapped
 * SDK field for its term and wraps the result in a client term type. Equality becomes a simple
 * term, existence is built from the field name, and all-of becomes a grouping term.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;
using Welletec.Pilot.SDK.Search;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public class StringField : IField<string>, IContainsAllField<string>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.StringField _stringField;

        public StringField(Welletec.Pilot.SDK.Search.Fields.StringField stringField)
        {
            // Every method dereferences the wrapped field, so a null is rejected here instead of
            // failing later.
            if (stringField == null)
                throw new ArgumentNullException(nameof(stringField));

            _stringField = stringField;
        }

        public ISearchTerm Be(string value)
        {
            return new SimpleSearchTerm(_stringField.Be(value));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new Welletec.Pilot.SDK.Search.SearchTerms.ExistsTerm(_stringField.FieldName));
        }

        public ISearchTerm ContainsAll(params string[] values)
        {
            return new GroupingSearchTerm(_stringField.ContainsAll(values));
        }
    }
}
