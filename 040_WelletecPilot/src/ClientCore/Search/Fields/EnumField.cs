/*
 * Generic base for enum-valued search fields. It holds the SDK enum field, delegates equality, set
 * and existence terms to it and wraps each one in a ClientCore term. Subclasses supply only
 * WithPrefix, which they forward to their storage-specific SDK field.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public abstract class EnumField<T> : IField<T>, IAnyOfField<T>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.EnumField<T> _enumField;

        protected abstract string WithPrefix(T value);

        /// <summary>
        /// Internal, so only types in this assembly can derive. The null check runs before a
        /// subclass constructor body stores its own copy.
        /// </summary>
        internal EnumField(Welletec.Pilot.SDK.Search.Fields.EnumField<T> enumField)
        {
            if (enumField == null) throw new ArgumentNullException(nameof(enumField));

            _enumField = enumField;
        }

        public ISearchTerm Be(T value)
        {
            return new SimpleSearchTerm(_enumField.Be(value));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_enumField.FieldName));
        }

        public ISearchTerm BeAnyOf(params T[] values)
        {
            // The values array goes to the SDK unchanged; the wrapper only changes the term type.
            return new AnyOfSearchTerm(_enumField.BeAnyOf(values));
        }
    }
}
