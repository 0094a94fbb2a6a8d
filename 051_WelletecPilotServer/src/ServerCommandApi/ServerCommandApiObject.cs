/*
 * Connects a client connection to the database's command service. Registering a command name adds
 * this object as the handler for it. Incoming requests for registered names are forwarded to the
 * client through its callback, and the client's results are returned through PublishCommandResult.
 * The base class keeps each request's result callback until the result arrives. The Redis variant
 * keeps none and publishes results through the service. Closing the client connection disposes
 * every registration this object made.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Security;
using Welletec.Pilot.Server.Model;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    internal class ServerCommandObject : IServerCommandApi, IServerCommandHandler, IAsyncDisposable
    {
        protected readonly IClosableServerCommandCallback _callback;
        protected readonly IDatabase _database;
        protected bool _isDisposed;

        /// <summary>
        /// Command names this object accepts. Requests for other names are ignored even if the
        /// service routes them here.
        /// </summary>
        protected readonly ConcurrentHashSet<string> _supportedCommands = new ConcurrentHashSet<string>();
        protected readonly ConcurrentDictionary<Guid, IServerCommandResultCallback> _processing = new ConcurrentDictionary<Guid, IServerCommandResultCallback>();
        private readonly ConcurrentBag<IDisposable> _registrations = new ConcurrentBag<IDisposable>();

        public ServerCommandObject(
            IClosableServerCommandCallback callback,
            IDatabaseManager databaseManager,
            IAuthenticationObject auth)
        {
            _callback = callback;
            // When the connection closes, this object unsubscribes and disposes itself.
            _callback.Closed += OnClosed;

            _database = databaseManager.GetDatabase(auth.DatabaseName);
        }

        public virtual void HandleCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(typeof(ServerCommandObject).Name);

            // A request for a name that is not registered is dropped silently, so the requester
            // gets no result.
            if (!_supportedCommands.Contains(commandName))
                return;

            // A repeated request id replaces the earlier callback, and the earlier requester gets
            // no result.
            _processing[requestId] = resultCallback;

            _callback.NotifyCommandRequested(commandName, requestId, data);
        }

        public void RegisterCommandHandler(string commandName)
        {
            _supportedCommands.TryAdd(commandName);
            // The registration handle is kept and disposed with this object, which removes the
            // handler from the service.
            _registrations.Add(_database.ServerCommandService.RegisterCommandHandler(commandName, this));
        }

        public virtual void PublishCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            // Only the first result for a request id is delivered. Unknown or repeated ids are
            // ignored.
            if (_processing.TryRemove(requestId, out var callback))
                callback.NotifyCommandResult(requestId, data, result);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            _callback.Closed -= OnClosed;
            // DisposeAsync finishes synchronously, so the ValueTask it returns can be ignored.
            DisposeAsync();
        }

        public ValueTask DisposeAsync()
        {
            _isDisposed = true;
            // Draining with TryTake means each registration is disposed only once, even if
            // disposal runs more than once or on several threads.
            while (_registrations.TryTake(out var registration))
                registration.Dispose();
            return ValueTask.CompletedTask;
        }
    }

    internal class RedisServerCommandObject : ServerCommandObject, IServerCommandResultRoutedHandler
    {
        private readonly IServerCommandResultCallback _resultCallback;

        public RedisServerCommandObject(
            IClosableServerCommandCallback callback,
            IDatabaseManager databaseManager,
            IAuthenticationObject auth) : base(callback, databaseManager, auth)
        {
            // The result callback is the database's command service. For the Redis service,
            // NotifyCommandResult publishes to every node.
            _resultCallback = _database.ServerCommandService; // redis publish result from parallel nodes
        }

        /// <summary>
        /// Results are not matched to a local pending request. They go to the service, which
        /// delivers them to the node that holds the request's callback.
        /// </summary>
        public override void PublishCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            _resultCallback.NotifyCommandResult(requestId, data, result);
        }

        public override void HandleCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(ServerCommandObject));

            if (!_supportedCommands.Contains(commandName))
                return;

            // The resultCallback argument is not stored, because results are sent through the
            // service by request id.
            _callback.NotifyCommandRequested(commandName, requestId, data);
        }
    }

    /// <summary>
    /// Wraps an IServerCallback so that it can be passed where an IServerCommandResultCallback is
    /// expected, forwarding each result unchanged.
    /// </summary>
    internal sealed class LegacyServerCommandResultAdapter : IServerCommandResultCallback
    {
        private readonly IServerCallback _callback;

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
