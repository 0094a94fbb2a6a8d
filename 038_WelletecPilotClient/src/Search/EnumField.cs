using System;
using Welletec.Pilot.Client.Search.QueryBuilder.SearchTerms;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.Client.Search
{
    /// <summary>
    /// Subclasses provide the prefixed form of a value for their storage width.
    /// </summary>
    public abstract class EnumField<T> : IField<T>, IAnyOfField<T>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.EnumField<T> _enumField;

        protected abstract string WithPrefix(T value);

        /// <summary>
        /// Internal, so only this assembly can create enum fields.
        /// </summary>
        internal EnumField(Welletec.Pilot.SDK.Search.Fields.EnumField<T> enumField)
        {
            if (enumField == null)
            {
                throw new ArgumentNullException(nameof(enumField));
            }
            _enumField = enumField;
        }

        /// <summary>
        /// Yield search term for a specified value
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// Search term of the field for a specified value
        /// </returns>
        public ISearchTerm Be(T value)
        {
            return new SimpleSearchTerm(_enumField.Be(value));
        }

        public ISearchTerm Exists()
        {
            // The existence check uses the field name, whatever the enum value.
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_enumField.FieldName));
        }


        /// <summary>
        /// Yields search term, that indicates if a value of the field is one of the specified values.
        /// </summary>
        /// <param name="values">Any of these values.</param>
        /// <returns>
        /// New search term with a specified values
        /// </returns>
        public ISearchTerm BeAnyOf(params T[] values)
        {
            // Empty or null arrays are passed through to the SDK as given.
            return new AnyOfSearchTerm(_enumField.BeAnyOf(values));
        }
    }
}
