using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Common.Numerators
{
    /// <summary>
    /// Asks its providers in the given order and takes the first answer: the first non-null
    /// value, or the first list that holds a non-null value.
    /// </summary>
    public class NumeratorKeywordProviderAggregator<T> : INumeratorKeywordProvider<T>
    {
        private readonly IReadOnlyList<INumeratorKeywordProvider<T>> _providers;

        public NumeratorKeywordProviderAggregator(IEnumerable<INumeratorKeywordProvider<T>> providers)
        {
            _providers = providers.ToList();
        }

        public object GetValue(T obj, string keyword, string format, int depth = 0)
        {
            foreach (var provider in _providers)
            {
                var value = provider.GetValue(obj, keyword, format, depth);
                if (value != null)
                    return value;
            }

            return null;
        }

        public IEnumerable<object> GetValues(T obj, string keyword, string format, int depth = 0)
        {
            foreach (var provider in _providers)
            {
                var values = provider.GetValues(obj, keyword, format, depth)?.ToList();
                if (values != null && values.Any(x => x != null))
                    return values;
            }

            return Enumerable.Empty<object>();
        }
    }
}
