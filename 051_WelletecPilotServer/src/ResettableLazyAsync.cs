using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Asynchronous counterpart of ResettableLazy: the factory runs once, on the first Value call,
    /// and every caller awaits the same task until Reset. A failed load stays the cached result
    /// until Reset.
    /// </summary>
    internal class ResettableLazyAsync<T>
    {
        private readonly Func<Task<T>> _factory;
        private Lazy<Task<T>> _container;

        public ResettableLazyAsync(Func<Task<T>> factory)
        {
            _factory = factory;
            Reset();
        }

        public Task<T> Value => _container.Value;

        /// <summary>
        /// True once the load has been started, whether or not it has finished.
        /// </summary>
        public bool IsValueCreated => _container.IsValueCreated;

        public void Reset()
        {
            // Swapping in a new container makes the next Value call start a new load; callers
            // already awaiting the old task keep its result.
            _container = new Lazy<Task<T>>(() => _factory());
        }
    }
}
