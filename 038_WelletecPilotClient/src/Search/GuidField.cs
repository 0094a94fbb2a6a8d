/*
 * Client Guid field with exact, any-of and existence terms but no range. Each method asks the
 * wrapped SDK field for the term and wraps it in a client term type. The constructor is internal,
 * so instances come from inside the assembly, such as AttributeFields.State.
 */
using System;
using Welletec.Pilot.Client.Search.QueryBuilder.SearchTerms;

namespace Welletec.Pilot.Client.Search
{
    public class GuidField : IField<Guid>, IAnyOfField<Guid>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.GuidField _guidField;

        internal GuidField(Welletec.Pilot.SDK.Search.Fields.GuidField guidField)
        {
            if (guidField == null)
            {
                throw new ArgumentNullException(nameof(guidField));
            }

            _guidField = guidField;
        }

        public ISearchTerm Be(Guid value)
        {
            return new SimpleSearchTerm(_guidField.Be(value));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_guidField.FieldName));
        }

        public ISearchTerm BeAnyOf(params Guid[] values)
        {
            return new AnyOfSearchTerm(_guidField.BeAnyOf(values));
        }
    }
}
