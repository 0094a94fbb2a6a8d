/*
 * Wraps an SDK GuidField for queries on id values and offers equality, set-membership and
 * existence terms. Each is delegated to the SDK and wrapped for the query builder.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public class GuidField : IField<System.Guid>, IAnyOfField<System.Guid>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.GuidField _guidField;

        /// <summary>
        /// Accepts any SDK GuidField subtype. AttributeFields.State and ObjectFields.StateId pass a
        /// UserStateIdField here, so this wrapper also serves that field type.
        /// </summary>
        internal GuidField(Welletec.Pilot.SDK.Search.Fields.GuidField guidField)
        {
            if (guidField == null) throw new ArgumentNullException(nameof(guidField));

            _guidField = guidField;
        }

        public ISearchTerm Be(System.Guid value)
        {
            return new SimpleSearchTerm(_guidField.Be(value));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_guidField.FieldName));
        }

        public ISearchTerm BeAnyOf(params System.Guid[] values)
        {
            // Thanks to params, ids can be passed inline or as an array; the array reaches the SDK
            // unchanged.
            return new AnyOfSearchTerm(_guidField.BeAnyOf(values));
        }
    }
}
