using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Common.Numerators
{
    /// <summary>
    /// Asks its providers one after another, in the given order, and takes the first answer: the
    /// first non-null value, or the first list that holds a non-null value. Later providers are
    /// not asked, so a counter further down is not advanced when an earlier provider knew the
    /// keyword.
    /// </summary>
    public class AsyncNumeratorKeywordProviderAggregator<T> : IAsyncNumeratorKeywordProvider<T>
    {
        private readonly IReadOnlyList<IAsyncNumeratorKeywordProvider<T>> _providers;

        public AsyncNumeratorKeywordProviderAggregator(IEnumerable<IAsyncNumeratorKeywordProvider<T>> providers)
        {
            _providers = providers.ToList();
        }

        public async Task<object> GetValueAsync(T obj, string keyword, string format, int depth = 0)
        {
            foreach (var provider in _providers)
            {
                var value = await provider.GetValueAsync(obj, keyword, format, depth);
                if (value != null)
                    return value;
            }

            return null;
        }

        public async Task<IEnumerable<object>> GetValuesAsync(T obj, string keyword, string format, int depth = 0)
        {
            foreach (var provider in _providers)
            {
                var values = (await provider.GetValuesAsync(obj, keyword, format, depth))?.ToList();
                if (values != null && values.Any(x => x != null))
                    return values;
            }

            return Enumerable.Empty<object>();
        }
    }
}
