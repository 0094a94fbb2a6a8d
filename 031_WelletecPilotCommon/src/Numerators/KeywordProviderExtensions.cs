using System.Collections.Generic;

namespace Welletec.Pilot.Common.Numerators
{
    public static class KeywordProviderExtensions
    {
        /// <summary>
        /// Lets an asynchronous provider serve a synchronous Formatter: each call blocks until the
        /// provider's task is done. Do not use it on a thread whose synchronization context the
        /// provider needs to finish.
        /// </summary>
        public static INumeratorKeywordProvider<T> AsSync<T>(this IAsyncNumeratorKeywordProvider<T> provider)
        {
            return new SyncKeywordProvider<T>(provider);
        }

        private sealed class SyncKeywordProvider<T> : INumeratorKeywordProvider<T>
        {
            private readonly IAsyncNumeratorKeywordProvider<T> _provider;

            public SyncKeywordProvider(IAsyncNumeratorKeywordProvider<T> provider)
            {
                _provider = provider;
            }

            public object GetValue(T obj, string keyword, string format, int depth = 0)
            {
                return _provider.GetValueAsync(obj, keyword, format, depth).GetAwaiter().GetResult();
            }

            public IEnumerable<object> GetValues(T obj, string keyword, string format, int depth = 0)
            {
                return _provider.GetValuesAsync(obj, keyword, format, depth).GetAwaiter().GetResult();
            }
        }
    }
}
