using System;
using System.Collections.Generic;
using log4net;

namespace Welletec.Pilot.Common.Extensions
{
    /// <summary>
    /// Holds the host services that extensions may take in their constructors, one instance a
    /// type. Disposing the container disposes the services it holds.
    /// </summary>
    public class ExportsContainer : IExportsContainer
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(ExportsContainer));

        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        /// <summary>
        /// An unknown type yields null, not an exception.
        /// </summary>
        public object Resolve(Type t)
        {
            return _services.TryGetValue(t, out var service) ? service : null;
        }

        /// <summary>
        /// A later registration for the same type replaces the earlier one.
        /// </summary>
        public void Register<T>(T service)
        {
            _services[typeof(T)] = service;
        }

        /// <summary>
        /// A throwing Dispose is logged and does not stop the rest.
        /// </summary>
        public void Dispose()
        {
            foreach (var service in _services.Values)
            {
                try
                {
                    (service as IDisposable)?.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }

            _services.Clear();
        }
    }
}
