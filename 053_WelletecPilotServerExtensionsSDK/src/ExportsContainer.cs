/*
 * Holds services shared with extension code, keyed by type. Register stores one instance per type,
 * and RegisterAsNew stores a factory that Resolve calls again on every lookup. Resolve checks the
 * instance map before the factory map, so a type present in both returns the registered instance.
 * Dispose disposes the registered instances and the objects tracked from factory calls, logging
 * and swallowing each failure so one bad service does not stop the rest, then empties all three
 * collections.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public class ExportsContainer : IExportsContainer
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(IExportsContainer));

        /// <summary>
        /// Collects objects created by factories during Resolve so that Dispose can release them;
        /// registered instances are never added here.
        /// </summary>
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private readonly Dictionary<Type, object> _extensionServices = new Dictionary<Type, object>();
        readonly Dictionary<Type, GetServiceDelegate<object>> _newExtensionServices = new Dictionary<Type, GetServiceDelegate<object>>();

        public object Resolve(Type t)
        {
            object service;
            if (_extensionServices.TryGetValue(t, out service))
                return service;

            GetServiceDelegate<object> createService;
            if (_newExtensionServices.TryGetValue(t, out createService))
            {
                service = createService();
                var disposable = service as IDisposable;
                if (service != null)
                    _disposables.Add(disposable);
                return service;
            }
            return null;
        }

        public void Register<T>(T service)
        {
            // Registering the same type again replaces the earlier instance. The key is the static
            // type T, so Resolve must ask for exactly that type.
            _extensionServices[typeof(T)] = service;
        }

        public void RegisterAsNew<T>(GetServiceDelegate<object> getService)
        {
            _newExtensionServices[typeof(T)] = getService;
        }

        public void Dispose()
        {
            foreach (var extensionService in _extensionServices)
            {
                var disposable = extensionService.Value as IDisposable;
                DisposeSafe(disposable);
            }

            foreach (var disposable in _disposables)
            {
                DisposeSafe(disposable);
            }

            _disposables.Clear();
            _extensionServices.Clear();
            _newExtensionServices.Clear();
        }

        private void DisposeSafe(IDisposable toDispose)
        {
            try
            {
                if (toDispose != null)
                    toDispose.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public delegate T GetServiceDelegate<out T>();
    }
}
