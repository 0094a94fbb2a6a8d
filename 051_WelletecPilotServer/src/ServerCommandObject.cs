/*
 * Connects a client session to server commands. The session registers the command names it can
 * answer, and incoming requests are forwarded to it through the closable callback. The results it
 * publishes are routed back to the requester. The base class keeps each requester's callback in
 * _processing for in-process routing, while the Redis subclass stores none and publishes results
 * to Redis instead. Closing the session unsubscribes and marks the object disposed, after which
 * HandleCommand throws.
 */
using System;
using System.Collections.Concurrent;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    internal class ServerCommandObject : IServerCommandApi, IServerCommandHandler, IDisposable
    {
        protected readonly IClosableServerCommandCallback _callback;
        protected readonly IDatabase _database;
        /// <summary>
        /// Names this session has registered; requests for any other name are silently ignored.
        /// </summary>
        protected readonly ConcurrentHashSet<string> _supportedCommands = new ConcurrentHashSet<string>();
        protected readonly ConcurrentDictionary<Guid, IServerCallback> _processing = new ConcurrentDictionary<Guid, IServerCallback>();

        protected bool _isDisposed;

        public ServerCommandObject(IClosableServerCommandCallback callback, IDatabaseManager databaseManager, IAuthenticationObject auth)
        {
            _callback = callback;
            _callback.Closed += OnClosed;
            _database = databaseManager.GetDatabase(auth.DatabaseName);
        }

        public virtual void HandleCommand(string commandName, Guid requestId, byte[] data, IServerCallback callback)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(typeof(ServerCommandObject).Name);
            if (!_supportedCommands.Contains(commandName))
                return;
            
            // Stored before notifying the session so a result published straight away can still
            // find its requester; PublishCommandResult removes the entry.
            _processing[requestId] = callback;
            _callback.NotifyCommandRequested(commandName, requestId, data);
        }

        public void RegisterCommandHandler(string commandName)
        {
            _supportedCommands.TryAdd(commandName);
            // The service keeps only a weak reference to this object.
            _database.ServerCommandService.RegisterCommandHandler(commandName, this);
        }

        public virtual void PublishCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            // Unknown or already answered ids, and entries stored with a null callback, deliver
            // nothing.
            if (_processing.TryRemove(requestId, out var callback) && callback != null)
            {
                callback.NotifyCommandResult(requestId, data, result);
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Detaching the handler drops the callback's event reference to this object.
            _callback.Closed -= OnClosed;
            Dispose();
        }

        public void Dispose()
        {
            // Only sets the flag; registrations in the service are left in place.
            _isDisposed = true;
        }
    }

    internal class RedisServerCommandObject : ServerCommandObject
    {
        private readonly IRedisDatabaseManager _redisDatabaseManager;

        public RedisServerCommandObject(IClosableServerCommandCallback callback, IDatabaseManager databaseManager, IAuthenticationObject auth)
            : base(callback, databaseManager, auth)
        {
            // The Redis manager comes from the database chosen by the session's DatabaseName.
            _redisDatabaseManager = _database.RedisManager;
        }

        public override void PublishCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            // Nothing is looked up locally; the callback is held in
            // RedisServerCommandService._processing on the invoking side and is reached through
            // its OnServerCommandProcessed.
            _redisDatabaseManager.NotifyServerCommandResult(requestId, data, result);
        }

        public override void HandleCommand(string commandName, Guid requestId, byte[] data, IServerCallback callback)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(typeof(ServerCommandObject).Name);
            if (!_supportedCommands.Contains(commandName))
                return;

            // No callback is stored, because RedisServerCommandService calls this with a null
            // callback and keeps the requester's callback itself.
            _callback.NotifyCommandRequested(commandName, requestId, data);
        }
    }
}
