using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Provides <see cref="IExtensionsService"/> dummy implementation.
    /// </summary>
    public class DummyExtensionService: IExtensionsService
    {
        /// <summary>
        /// Holds one instance per type, keyed by the exact generic argument used at registration
        /// and not by the runtime type.
        /// </summary>
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
        private readonly bool _returnEmptyIfNotRegistered;

        /// <summary>
        /// Initializes a new instance of the <see cref="DummyExtensionService" /> class.
        /// </summary>
        /// <param name="returnEmptyIfNotRegistered">if set to <c>true</c>, returns empty list if no service registered</param>
        public DummyExtensionService(bool returnEmptyIfNotRegistered = false)
        {
            _returnEmptyIfNotRegistered = returnEmptyIfNotRegistered;
        }
        
        /// <summary>
        /// Registers this service instance
        /// </summary>
        public void RegisterService<T>(T service)
        {
            // Registering again under the same type replaces the earlier instance, and Changed
            // fires on every registration.
            _services[typeof(T)] = service;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets this service instance
        /// </summary>
        public IEnumerable<T> GetService<T>()
        {
            // Lookup uses only the requested type, so a service registered as a concrete class is
            // not found when asked for by its interface.
            if (_services.TryGetValue(typeof(T), out var s))
                return new[] {(T)s};
            // By default an unregistered type throws, and only the constructor flag turns this
            // into an empty sequence.
            if (!_returnEmptyIfNotRegistered)
                throw new InvalidOperationException($"{typeof(T)} not registered");
            return Array.Empty<T>();
        }

        /// <summary>
        /// Gets the available inherited types.
        /// </summary>
        public IEnumerable<T> GetAvailableInheritedTypes<T>()
        {
            // This always returns an empty list, whatever has been registered.
            return new List<T>();
        }

        /// <summary>
        /// Occurs when services are set up.
        /// </summary>
        public event EventHandler Changed;
    }
}
