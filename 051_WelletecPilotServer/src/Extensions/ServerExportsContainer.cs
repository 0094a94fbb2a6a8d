/*
 * Holds extension services keyed by type, either as ready instances or as factories that run on
 * each lookup. Resolve checks instances first, then factories, and returns null when neither
 * matches. Dispose releases every registered instance and each disposable factory result, then
 * empties all registries.
 */
using log4net;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Server.Extensions
{
    public class ServerExportsContainer : IServerExportsContainer
    {
        public delegate T GetServiceDelegate<T>();

        private readonly ILog _logger = LogManager.GetLogger(typeof(ServerExportsContainer));
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private readonly Dictionary<Type, object> _extensionServices = new Dictionary<Type, object>();
        private readonly Dictionary<Type, GetServiceDelegate<object>> _newExtensionServices = new Dictionary<Type, GetServiceDelegate<object>>();

        /// <summary>
        /// Lookup needs an exact type match, so a service registered under an interface is not
        /// found by asking for its concrete class.
        /// </summary>
        public object Resolve(Type t)
        {
            object result;
            if (_extensionServices.TryGetValue(t, out result))
                return result;

            GetServiceDelegate<object> resultDelegate;
            if (_newExtensionServices.TryGetValue(t, out resultDelegate))
            {
                // The factory runs on every call, so each disposable result is tracked separately
                // for later disposal.
                result = resultDelegate();
                var disposable = result as IDisposable;
                if (disposable != null)
                    _disposables.Add(disposable);
                
                return result;
            }

            return null;
        }

        public void Register<T>(T service)
        {
            // The key is the compile-time T, so Register<IFoo>(impl) stores the service under
            // IFoo, and registering the same T again replaces the earlier instance.
            _extensionServices[typeof(T)] = service;
        }

        public void RegisterAsNew<T>(GetServiceDelegate<object> getService)
        {
            _newExtensionServices[typeof(T)] = getService;
        }

        public void Dispose()
        {
            // Registered instances are disposed here too, so the container owns whatever is passed
            // to Register.
            foreach (var service in _extensionServices)
            {
                var disposable = service.Value as IDisposable;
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
            // Errors are logged and swallowed so that one failing service does not stop the rest
            // from being released.
            try
            {
                toDispose?.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
