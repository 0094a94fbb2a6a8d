using System;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Registers the callback URL of a named URL handler.
    /// </summary>
    public interface IUrlHandlerRegistryApi
    {
        bool IsHandlerRegistered(string handlerName);
        void RegisterHandler(string handlerName, Uri callbackUrl);
        void UnregisterHandler(string handlerName);
    }
}
