using System.Linq;
using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Enum values are indexed as numbers; the subclass picks the numeric width in WithPrefix.
    /// </summary>
    public abstract class EnumField<T> : FieldBase, IField<T>, IAnyOfField<T>
    {
        protected EnumField(string fieldName, FieldComparerType comparerType)
            : base(fieldName, comparerType)
        {
        }

        /// <summary>
        /// The value as the query text of its number, with the numeric prefix.
        /// </summary>
        public abstract string WithPrefix(T value);

        public ISearchTerm Be(T value)
        {
            return new SimpleSearchTerm(FieldName, WithPrefix(value));
        }

        public ISearchTerm BeAnyOf(params T[] values)
        {
            return new AnyOfSearchTerm(FieldName, values.Select(WithPrefix));
        }
    }
}
