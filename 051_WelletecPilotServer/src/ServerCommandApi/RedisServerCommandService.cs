/*
 * Coordinates server commands across nodes through Redis. Each node records its local handlers by
 * command name under a fresh identity and publishes that identity as the supported handler.
 * Invocations are broadcast, and only the node whose local identity matches Redis's current one
 * runs the handler. Its result is published back, and only the node holding the pending callback
 * for that request id delivers it. A timer keeps the Redis entries alive at half the expiration
 * timeout and drops local entries whose refresh fails. Handler changes cause pending requests to
 * be resent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Security;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    internal class RedisServerCommandService : IServerCommandService, IDisposable, IServerCommandResultCallback, IRedisCommandApiInvokeListener, IRedisCommandApiResultListener, IRedisCommandApiHandlerRegistered
    {
        public static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(RedisServerCommandService));

        private readonly IRedisDatabaseManager _redisDatabaseManager;
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        /// <summary>
        /// Guards _availableOnNodeCommandHandlers and keeps each local change paired with the
        /// matching Redis supported-command write, so the two do not drift apart under concurrent
        /// registration.
        /// </summary>
        private readonly object _registrationLock = new object();
        /// <summary>
        /// Requests this node has invoked and is still waiting on, keyed by request id and by
        /// command name. Re-sending after a handler change depends on this.
        /// </summary>
        private readonly ConcurrentProcessedCommands _processingCommands = new ConcurrentProcessedCommands();
        /// <summary>
        /// Holds at most one local handler per command name, with the identity it was published
        /// under in Redis.
        /// </summary>
        private readonly Dictionary<string, ServerCommandApiHandler> _availableOnNodeCommandHandlers = new Dictionary<string, ServerCommandApiHandler>();

        public RedisServerCommandService(IRedisDatabaseManager redisDatabaseManager)
        {
            _redisDatabaseManager = redisDatabaseManager;
            // Each subscription handle is kept so that Dispose can unsubscribe it. The casts
            // choose which listener role is subscribed.
            _disposables.Add(_redisDatabaseManager.Subscribe((IRedisCommandApiResultListener)this));
            _disposables.Add(_redisDatabaseManager.Subscribe((IRedisCommandApiInvokeListener)this));
            _disposables.Add(_redisDatabaseManager.Subscribe((IRedisCommandApiHandlerRegistered)this));
            // The refresh runs at once and then every half expiration timeout. For example, a 60 s
            // timeout gives a 30000 ms period, so each entry is renewed twice before it could
            // expire.
            _disposables.Add(new Timer(RefreshSupportedCommands, null,
                0, (int)(_redisDatabaseManager.ExpirationTimeout.TotalMilliseconds / 2)));
        }

        public IDisposable RegisterCommandHandler(string commandName, IServerCommandHandler handler)
        {
            // A new identity for each registration lets other nodes, and later checks, tell this
            // registration apart from an earlier or later one for the same name.
            var handlerIdentity = Guid.NewGuid();
            // The handler is held weakly. If it is collected, OnServerCommandInvoked finds a null
            // target and throws.
            var entry = new ServerCommandApiHandler(handlerIdentity, new WeakReference(handler));
            lock (_registrationLock)
            {
                _availableOnNodeCommandHandlers[commandName] = entry;
                _redisDatabaseManager.SetSupportedCommand(commandName, handlerIdentity);
            }
            // Notification happens outside the lock. Remote nodes and the local listener then
            // re-check Redis and resend pending requests.
            _redisDatabaseManager.NotifyCommandHandlerRegistered(commandName);
            HandleLocalEvent(() => OnServerCommandHandlerRegistered(commandName));

            return new ServerCommandRegistration(() =>
            {
                bool notifyRemoteNodes = false;
                var supportedHandlerIdentity = Guid.Empty;
                lock (_registrationLock)
                {
                    // The entry is removed only if it is still this registration's entry. A newer
                    // registration for the same name that replaced it is left in place.
                    if (_availableOnNodeCommandHandlers.TryGetValue(commandName, out var localRegistration) &&
                        ReferenceEquals(localRegistration, entry))
                    {
                        _availableOnNodeCommandHandlers.Remove(commandName);
                        // Other nodes are notified if this node's Redis entry was removed, or if
                        // no node supports the command any more. Either way, pending requests must
                        // be re-routed, or HandlerUnavailable must be raised.
                        notifyRemoteNodes = _redisDatabaseManager.RemoveSupportedCommand(commandName, handlerIdentity) ||
                                            !_redisDatabaseManager.IsCommandSupported(commandName, out supportedHandlerIdentity);
                    }
                }

                if (notifyRemoteNodes)
                {
                    _redisDatabaseManager.NotifyCommandHandlerRegistered(commandName);
                    HandleLocalEvent(() => OnServerCommandHandlerRegistered(commandName));
                }
            });
        }

        public void CancelCommand(Guid requestId)
        {
            _processingCommands.TryRemove(requestId, out var resultCallback);
        }

        public void InvokeCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback)
        {
            // The same validation runs on the receiving side in OnServerCommandInvoked, because a
            // remote node's input arrives there without passing through this method.
            PersistedInputValidator.String(commandName, PersistedInputValidator.MaxCommandNameLength, nameof(commandName));
            PersistedInputValidator.Bytes(data, PersistedInputValidator.MaxBinaryBytes, nameof(data));

            // Reject before bookkeeping.
            var supportedHandlerIdentity = Guid.Empty;
            var isCommandSupported = _redisDatabaseManager.IsCommandSupported(commandName, out supportedHandlerIdentity);
            if (!isCommandSupported)
                throw new PilotServerException($"Command {commandName} handler is not registered");
            // The request is recorded before it is broadcast, so a result that arrives quickly can
            // still find its callback.
            _processingCommands.AddCommand(commandName, requestId, data, resultCallback);
            _redisDatabaseManager.NotifyServerCommandInvoked(commandName, requestId, data);
            // The local listener is called directly as well as through Redis, so a handler on this
            // node sees the request. Its exceptions are logged and not thrown back to the caller.
            HandleLocalEvent(() => OnServerCommandInvoked(commandName, requestId, data));
        }

        public void OnServerCommandInvoked(string commandName, Guid requestId, byte[] data)
        {
            PersistedInputValidator.String(commandName, PersistedInputValidator.MaxCommandNameLength, nameof(commandName));
            PersistedInputValidator.Bytes(data, PersistedInputValidator.MaxBinaryBytes, nameof(data));

            ServerCommandApiHandler localRegistration;
            var database = _redisDatabaseManager;
            IServerCommandHandler handler;
            var supportedCommandHandlerIdentity = Guid.Empty;
            lock (_registrationLock)
            {
                // Any mismatch returns quietly. Examples are a handler that is not local, a
                // command that is no longer supported, or a Redis entry that points at another
                // node's identity. This way at most one node, the one whose identity Redis holds,
                // handles each broadcast.
                if (!_availableOnNodeCommandHandlers.TryGetValue(commandName, out localRegistration) ||
                    !database.IsCommandSupported(commandName, out supportedCommandHandlerIdentity) ||
                    localRegistration.Identity != supportedCommandHandlerIdentity)
                    return;
            }
            handler = localRegistration.Reference.Target as IServerCommandHandler;
            if (handler == null)
                throw new PilotServerException($"Command {commandName} handler is not registered");
            try
            {
                handler.HandleCommand(commandName, requestId, data, this);
            }
            catch
            {
                // Any handler exception is replaced by this generic message, and the original
                // exception is not attached.
                throw new PilotServerException($"Command {commandName} handler is not responding");
            }
        }

        public void OnServerCommandProcessed(Guid requestId, byte[] data, ServerCommandResult result)
        {
            // Results are broadcast to every node. Only the node that recorded the request finds a
            // callback, and removing it means the callback is invoked at most once.
            if (_processingCommands.TryRemove(requestId, out var resultCallback))
                resultCallback.NotifyCommandResult(requestId, data, result);
        }

        /// <summary>
        /// This service is the result callback given to local handlers. A result is published for
        /// remote nodes and also delivered locally, in case the request came from this node.
        /// </summary>
        public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            // Send the result to Redis
            _redisDatabaseManager.NotifyServerCommandResult(requestId, data, result);
            HandleLocalEvent(() => OnServerCommandProcessed(requestId, data, result));
        }

        public void OnServerCommandHandlerRegistered(string commandName)
        {
            bool isCommandAvailable;
            var database = _redisDatabaseManager;
            var handlerIdentity = Guid.Empty;
            lock (_registrationLock)
            {
                isCommandAvailable = database.IsCommandSupported(commandName, out handlerIdentity);
                // If Redis now names a different identity, another registration has taken over.
                // The local entry is dropped so this node stops treating itself as the handler.
                if (isCommandAvailable &&
                    _availableOnNodeCommandHandlers.TryGetValue(commandName, out var localRegistration) &&
                    localRegistration.Identity != handlerIdentity)
                    _availableOnNodeCommandHandlers.Remove(commandName);
            }
            if (!isCommandAvailable)
            {
                // No node supports the command, so subscribers are told and pending requests stay
                // queued.
                HandlerUnavailable?.Invoke(commandName);
                return;
            }
            var status = _processingCommands.GetCommandList(commandName);
            foreach (var request in status)
            {
                // TryRemove is used before re-sending because InvokeCommand adds the request
                // again. Only the caller that wins the removal re-sends, which stops two
                // concurrent notifications from sending it twice.
                if (_processingCommands.TryRemove(request.ProcessId, out var resultCallback))
                {
                    try
                    {
                        InvokeCommand(commandName, request.ProcessId, request.Data, resultCallback);
                    }
                    catch (Exception ex)
                    {
                        // Kept pending so a later registration can resend it.
                        _processingCommands.AddCommand(commandName, request.ProcessId, request.Data, resultCallback);
                        Logger.Error(ex);
                    }
                }
            }
        }

        public event Action<string> HandlerUnavailable;

        /// <summary>
        /// Runs on a timer thread. Exceptions are logged so a Redis failure does not end the timer
        /// callback with an unhandled exception.
        /// </summary>
        private void RefreshSupportedCommands(object state)
        {
            try
            {
                var database = _redisDatabaseManager;
                lock (_registrationLock)
                {
                    // The loop works on a copy because entries are removed from the dictionary
                    // inside it.
                    foreach (var handler in _availableOnNodeCommandHandlers.ToList())
                    {
                        // A failed refresh means Redis no longer holds this node's identity for
                        // the command, so the local entry is dropped.
                        if (!database.RefreshSupportedCommand(handler.Key, handler.Value.Identity))
                            _availableOnNodeCommandHandlers.Remove(handler.Key);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Local dispatch of a Redis event. Failures are logged and not thrown, so the Redis write
        /// that went before it still counts.
        /// </summary>
        private static void HandleLocalEvent(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// This disposes the three Redis subscriptions and the refresh timer. Local registrations
        /// and pending requests are left as they are.
        /// </summary>
        public void Dispose()
        {
            foreach (var disposable in _disposables)
            {
                disposable.Dispose();
            }
        }

        #region ConcurrentProcessedCommands

        /// <summary>
        /// Pending requests kept in three maps under one lock: id to callback, id to command name,
        /// and command name to the requests with their payloads. All three are updated together, so
        /// an id is either in every map or in none.
        /// </summary>
        internal class ConcurrentProcessedCommands
        {
            private readonly Dictionary<Guid, IServerCommandResultCallback> _processing = new Dictionary<Guid, IServerCommandResultCallback>();
            private readonly Dictionary<string, HashSet<ServerCommandApiRequest>> _processingCommands = new Dictionary<string, HashSet<ServerCommandApiRequest>>();
            private readonly Dictionary<Guid, string> _requestIdToCommandName = new Dictionary<Guid, string>();
            private readonly object _lock = new object();

            public void AddCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback)
            {
                lock (_lock)
                {
                    // A repeated request id replaces the stored callback and command name.
                    _processing[requestId] = resultCallback;
                    _requestIdToCommandName[requestId] = commandName;
                    if (!_processingCommands.TryGetValue(commandName, out var commandList))
                    {
                        commandList = new HashSet<ServerCommandApiRequest>();
                        _processingCommands[commandName] = commandList;
                    }
                    commandList.Add(new ServerCommandApiRequest(requestId, data));
                }
            }

            public bool TryRemove(Guid processId, out IServerCommandResultCallback resultCallback)
            {
                lock (_lock)
                {
                    // Returns false if any of the three lookups misses. In that case nothing is
                    // removed and the callback may still have been set.
                    if (_processing.TryGetValue(processId, out resultCallback)
                        && _requestIdToCommandName.TryGetValue(processId, out var commandName)
                        && _processingCommands.TryGetValue(commandName, out var commandList))
                    {
                        // The request is removed by an instance built from the id alone, without
                        // its payload.
                        commandList.Remove(new ServerCommandApiRequest(processId));
                        _requestIdToCommandName.Remove(processId);
                        _processing.Remove(processId);
                        return true;
                    }
                    return false;
                }
            }

            public List<ServerCommandApiRequest> GetCommandList(string commandName)
            {
                lock (_lock)
                {
                    // A copy is returned so that callers can iterate while TryRemove and
                    // AddCommand change the set.
                    return _processingCommands.TryGetValue(commandName, out var commandList)
                        ? commandList.ToList()
                        : new List<ServerCommandApiRequest>();
                }
            }
        }
        #endregion
    }
}
