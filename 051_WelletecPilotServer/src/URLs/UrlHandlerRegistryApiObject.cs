/*
 * Checks the arguments of plugin calls, then passes them on to the IUrlHandlerRegistryService
 * given at construction, which holds all the state. Null or empty handler names and a null
 * callback URI are rejected before the registry sees them.
 */
using Welletec.Pilot.Server.Api.Contracts;
using System;

namespace Welletec.Pilot.Server.URLs
{
    /// <summary>
    /// Кастомный API для обработки custom URL (вызываемый из плагинов).
    /// </summary>
    internal class UrlHandlerRegistryApiObject : IUrlHandlerRegistryApi
    {
        private readonly IUrlHandlerRegistryService _registry;

        public UrlHandlerRegistryApiObject(IUrlHandlerRegistryService registry)
        {
            // A missing registry fails here, at construction, and not on the first call.
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        }
        public bool IsHandlerRegistered(string handlerName)
        {
            // An empty name raises ArgumentNullException too, the same as null.
            if (string.IsNullOrEmpty(handlerName))
                throw new ArgumentNullException(nameof(handlerName));

            return _registry.IsHandlerRegistered(handlerName);
        }

        public void RegisterHandler(string handlerName, Uri callbackUrl)
        {
            if (string.IsNullOrEmpty(handlerName))
                throw new ArgumentNullException(nameof(handlerName));

            if (callbackUrl == null)
                throw new ArgumentNullException(nameof(callbackUrl));

            // A duplicate name comes back as the registry's InvalidOperationException, which
            // passes through unchanged.
            _registry.RegisterHandler(handlerName, callbackUrl);
        }

        public void UnregisterHandler(string handlerName)
        {
            if (string.IsNullOrEmpty(handlerName))
                throw new ArgumentNullException(nameof(handlerName));

            // An unknown name is passed on as well; the registry below ignores it.
            _registry.UnregisterHandler(handlerName);
        }
    }
}
