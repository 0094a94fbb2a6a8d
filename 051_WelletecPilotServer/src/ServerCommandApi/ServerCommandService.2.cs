/*
 * Holds the in-process command service and the one-time registration handle shared with the Redis
 * service. Handlers are stored weakly by command name, and a later registration replaces an
 * earlier one. For handlers marked as result-routed, the service keeps the caller's callback and
 * passes itself instead, so results come back through NotifyCommandResult. Other handlers get the
 * caller's callback directly.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Security;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    internal sealed class ServerCommandRegistration : IDisposable
    {
        private readonly Action _dispose;
        private int _disposed;

        public ServerCommandRegistration(Action dispose)
        {
            _dispose = dispose;
        }

        public void Dispose()
        {
            // Interlocked.Exchange lets the dispose action run at most once, even if Dispose is
            // called at the same time from several threads.
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
                _dispose();
        }
    }

    internal class ServerCommandService : IServerCommandService, IDisposable, IServerCommandResultCallback
    {
        private readonly ConcurrentDictionary<string, WeakReference> _registrations = new ConcurrentDictionary<string, WeakReference>();
        private readonly ConcurrentDictionary<Guid, IServerCommandResultCallback> _processingCommands = new ConcurrentDictionary<Guid, IServerCommandResultCallback>();

        public IDisposable RegisterCommandHandler(string commandName, IServerCommandHandler handler)
        {
            var entry = new WeakReference(handler);
            _registrations[commandName] = entry;
            return new ServerCommandRegistration(() =>
            {
                // Removing by key and value only deletes this registration's own entry, so
                // disposing an old handle leaves a newer registration under the same name in
                // place.
                if (_registrations.TryRemove(KeyValuePair.Create(commandName, entry)))
                    HandlerUnavailable?.Invoke(commandName);
            });
        }

        public void CancelCommand(Guid requestId)
        {
            _processingCommands.TryRemove(requestId, out var callback);
        }

        public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            if (_processingCommands.TryRemove(requestId, out var callback))
                callback.NotifyCommandResult(requestId, data, result);
        }

        public void InvokeCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback)
        {
            PersistedInputValidator.String(commandName, PersistedInputValidator.MaxCommandNameLength, nameof(commandName));
            PersistedInputValidator.Bytes(data, PersistedInputValidator.MaxBinaryBytes, nameof(data));

            if (!_registrations.TryGetValue(commandName, out var registeredCommandHandler))
                throw new PilotServerException($"Command {commandName} handler is not registered");
            // A handler that has been collected counts as not registered, even though its entry is
            // still present.
            if (!(registeredCommandHandler.Target is IServerCommandHandler handler))
                throw new PilotServerException($"Command {commandName} handler is not registered");

            bool isResultRouted = handler is IServerCommandResultRoutedHandler;
            // A repeated request id is rejected only for routed handlers. Other handlers get the
            // callback directly, and the service stores nothing for them.
            if (isResultRouted && !_processingCommands.TryAdd(requestId, resultCallback))
                throw new PilotServerException($"Command {commandName} request id is already in use");

            try
            {
                handler.HandleCommand(commandName, requestId, data, isResultRouted ? this : resultCallback);
            }
            catch
            {
                if (isResultRouted)
                    _processingCommands.TryRemove(KeyValuePair.Create(requestId, resultCallback));
                throw new PilotServerException($"Command {commandName} handler is not responding");
            }
        }

        public event Action<string> HandlerUnavailable;

        public void Dispose()
        {

        }
    }
}
