/*
 * Maps handler names to callback URIs in a ConcurrentDictionary, so calls from several threads
 * need no extra locking. Names are matched by exact, case-sensitive string comparison.
 */
using Welletec.Pilot.Server.URLs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

internal class UrlHandlerRegistryService : IUrlHandlerRegistryService
{
    #region private fields
    readonly ConcurrentDictionary<string, IUrlHandler> _handlers = new ConcurrentDictionary<string, IUrlHandler>();
    #endregion

    #region IDispose
    public void Dispose()
    {
        _handlers.Clear();
    }
    #endregion

    #region IUrlHandlerRegistryService

    public ICollection<IUrlHandler> GetHandlers()
    {
        // ConcurrentDictionary.Values returns a read-only snapshot, so later registrations do not
        // show up in it.
        return _handlers.Values;
    }

    public void RegisterHandler(string handlerName, Uri callbackUrl)
    {
        var handler = new UrlHandler(handlerName, callbackUrl);
        // TryAdd is atomic, so if two calls register "x" at once, one succeeds, the other throws
        // and the first entry is kept.
        if (!_handlers.TryAdd(handlerName, handler))
        {
            throw new InvalidOperationException($"Handler '{handler.Name}' is already registered.");
        }
    }

    public void UnregisterHandler(string handlerName)
    {
        // A name that is not registered makes TryRemove return false, which is discarded, so this
        // does not throw.
        _handlers.TryRemove(handlerName, out _);
    }

    public bool IsHandlerRegistered(string handlerName)
    {
        return _handlers.ContainsKey(handlerName);
    }

    #endregion
}

class UrlHandler : IUrlHandler
{
    public UrlHandler(string name, Uri uri)
    {
        Name = name;
        Uri = uri;
    }
    #region IUrlHandler

    public string Name { get; }
    public Uri Uri { get; }
    #endregion
}
