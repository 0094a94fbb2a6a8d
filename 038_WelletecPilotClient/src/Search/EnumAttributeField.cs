/*
 * Builds search terms for an enum-valued attribute, matching one value or any of several.
 */
using System;
using System.Linq;

namespace Welletec.Pilot.Client.Search
{
    public class EnumAttributeField<T> : IField<T>, IAnyOfField<T>
    {
        private readonly string _fieldName;

        internal EnumAttributeField(string fieldName)
        {
            _fieldName = fieldName;
        }

        public ISearchTerm Be(T value)
        {
            return new SimpleSearchTerm(_fieldName, WithPrefix(value));
        }

        public ISearchTerm BeAnyOf(params T[] values)
        {
            return new AnyOfSearchTerm(_fieldName, values.Select(x => WithPrefix(x)));
        }

        private string WithPrefix(T value)
        {
            // An enum member whose numeric value is 3 becomes the fixed prefix followed by 3; a T
            // that cannot convert to long throws here.
            return "&#64;" + Convert.ToInt64(value);
        }
    }
}
