/*
 * Bridges server commands between the command service and one connected client.
 * ServerCommandObject registers command names with its database's command service, forwards
 * incoming requests to the client, and hands the client's result back to the requester's callback.
 * Closing the client disposes every registration. RedisServerCommandObject leaves request tracking
 * to the service, and LegacyServerCommandResultAdapter forwards results to an IServerCallback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Security;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    class ServerCommandObject : IServerCommandApi, IServerCommandHandler, IAsyncDisposable
    {
        protected readonly IClosableServerCommandCallback _callback;
        /// <summary>
        /// Command names registered through this object; requests for any other name are dropped
        /// silently.
        /// </summary>
        protected readonly ConcurrentHashSet<string> _supportedCommands = new ConcurrentHashSet<string>();
        /// <summary>
        /// Requests that are still pending, keyed by id; each one waits for a single result from
        /// the client.
        /// </summary>
        protected readonly ConcurrentDictionary<Guid, IServerCommandResultCallback> _processing = new ConcurrentDictionary<Guid, IServerCommandResultCallback>();
        protected readonly IDatabase _database;
        readonly ConcurrentBag<IDisposable> _registrations = new ConcurrentBag<IDisposable>();
        protected bool _isDisposed;

        public ServerCommandObject(IClosableServerCommandCallback callback, IDatabaseManager databaseManager, IAuthenticationObject auth)
        {
            _callback = callback;
            _callback.Closed += OnClosed;
            _database = databaseManager.GetDatabase(auth.DatabaseName);
        }

        public virtual void HandleCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(ServerCommandObject));

            if (!_supportedCommands.Contains(commandName))
                return;

            // The callback is stored before the client is told, so a result that comes back at
            // once can find it; a reused request id replaces the earlier callback.
            _processing[requestId] = resultCallback;
            _callback.NotifyCommandRequested(commandName, requestId, data);
        }

        public void RegisterCommandHandler(string commandName)
        {
            _supportedCommands.TryAdd(commandName);
            // The registration is kept so that disposal can withdraw it from the service.
            _registrations.Add(_database.ServerCommandService.RegisterCommandHandler(commandName, this));
        }

        public virtual void PublishCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            // TryRemove delivers at most one result per request, and unknown or repeated ids are
            // ignored.
            if (_processing.TryRemove(requestId, out var resultCallback))
                resultCallback.NotifyCommandResult(requestId, data, result);
        }

        void OnClosed(object sender, EventArgs e)
        {
            // Unsubscribing first stops this handler from running again before the registrations
            // are released.
            _callback.Closed -= OnClosed;
            DisposeAsync();
        }

        public ValueTask DisposeAsync()
        {
            _isDisposed = true;
            // Draining the bag with TryTake disposes each registration once; the work is
            // synchronous, so a completed ValueTask is returned.
            while (_registrations.TryTake(out var registration))
                registration.Dispose();
            return default(ValueTask);
        }
    }

    class RedisServerCommandObject : ServerCommandObject, IServerCommandResultRoutedHandler
    {
        readonly IServerCommandResultCallback _resultCallback;

        public RedisServerCommandObject(IClosableServerCommandCallback callback, IDatabaseManager databaseManager, IAuthenticationObject auth) : base(callback, databaseManager, auth)
        {
            // Results go to the database's command service, which holds the pending request in
            // place of this object.
            _resultCallback = _database.ServerCommandService;
        }

        public override void PublishCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            _resultCallback.NotifyCommandResult(requestId, data, result);
        }

        public override void HandleCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback)
        {
            if (_isDisposed)
                throw new ObjectDisposedException("ServerCommandObject");

            if (!_supportedCommands.Contains(commandName))
                return;

            // No callback is recorded here, because the service tracks the request and receives
            // the result through PublishCommandResult.
            _callback.NotifyCommandRequested(commandName, requestId, data);
        }
    }

    sealed class LegacyServerCommandResultAdapter : IServerCommandResultCallback
    {
        readonly IServerCallback _callback;

        public LegacyServerCommandResultAdapter(IServerCallback callback)
        {
            _callback = callback;
        }

        public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            _callback.NotifyCommandResult(requestId, data, result);
        }
    }
}
