/*
 * Acts as a small type-keyed service locator. Register stores one shared instance per type and
 * RegisterAsNew stores a factory. Resolve looks first at instances, then at factories, and returns
 * null for a type that has neither. Objects built by factories are remembered, so Dispose can
 * release them together with the registered instances, logging any failure rather than rethrowing
 * it.
 */
namespace Welletec.Pilot.PluginLoader.ClientHost
{
    using System;
    using System.Collections.Generic;
    using log4net;
    using PluginObjects;

    public class ExportsContainer : IExportsContainer, IDisposable
    {
        public delegate T GetServiceDelegate<T>();

        private readonly ILog _logger = LogManager.GetLogger(typeof(ExportsContainer));
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private readonly Dictionary<Type, object> _extensionServices = new Dictionary<Type, object>();
        private readonly Dictionary<Type, GetServiceDelegate<object>> _newExtensionServices = new Dictionary<Type, GetServiceDelegate<object>>();


        public object Resolve(Type t)
        {
            object service;
            // A type registered both ways resolves to the shared instance, and its factory is
            // never called.
            if (_extensionServices.TryGetValue(t, out service))
            {
                return service;
            }

            GetServiceDelegate<object> serviceDelegate;
            if (_newExtensionServices.TryGetValue(t, out serviceDelegate))
            {
                // The factory runs again on every Resolve, so two calls give two separate objects,
                // and each non-null result adds an entry to _disposables.
                service = serviceDelegate();
                var isDisposable = service as IDisposable;
                if (service != null)
                {
                    _disposables.Add(isDisposable);
                }
                return service;
            }
            return null;
        }

        public void Register<T>(T service)
        {
            // The key is the compile-time T, not the runtime type of service, so
            // Register<IFoo>(impl) resolves only for typeof(IFoo).
            _extensionServices[typeof(T)] = service;
        }

        public void RegisterAsNew<T>(GetServiceDelegate<object> getService)
        {
            _newExtensionServices[typeof(T)] = getService;
        }

        public void Dispose()
        {
            foreach (var pair in _extensionServices)
            {
                var disposable = pair.Value as IDisposable;
                DisposeSafe(disposable);
            }
            foreach (var disposable in _disposables)
            {
                DisposeSafe(disposable);
            }
            _disposables.Clear();
            _extensionServices.Clear();
            // After this clearing, Resolve returns null for every type until services are
            // registered again.
            _newExtensionServices.Clear();
        }

        private void DisposeSafe(IDisposable toDispose)
        {
            try
            {
                // Null entries are skipped by the null-conditional call, and a throwing Dispose is
                // logged so the remaining objects are still disposed.
                toDispose?.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
