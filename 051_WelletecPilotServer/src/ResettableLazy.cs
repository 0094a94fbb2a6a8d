/*
 * Caches a factory's result lazily and lets Reset discard it, so the next Value read runs the
 * factory again.
 */
using System;

namespace Welletec.Pilot.Server
{
    internal class ResettableLazy<T>
    {
        private readonly Func<T> _factory;
        private Lazy<T> _container;

        public ResettableLazy(Func<T> factory)
        {
            _factory = factory;
            // Builds the first container, so Value works before any Reset.
            Reset();
        }

        public T Value => _container.Value;

        public bool IsValueCreated => _container.IsValueCreated;

        public void Reset()
        {
            _container = new Lazy<T>(_factory);
        }
    }
}
