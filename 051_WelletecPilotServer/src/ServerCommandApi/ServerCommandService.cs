/*
 * Routes server commands from callers to the handler registered for each command name.
 * ServerCommandService works inside one process: it keeps one weak handler reference per name and,
 * for routed handlers, the pending callback per request id. RedisServerCommandService spreads the
 * same work across nodes. It publishes registrations, invocations and results through the Redis
 * database manager and also applies them locally. Only the node whose registration identity
 * matches the one in Redis runs the handler. ServerCommandRegistration makes sure each removal
 * runs only once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Security;
using log4net;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    class ServerCommandService : IServerCommandService
    {
        /// <summary>
        /// One handler per command name, held weakly; a later registration for the same name
        /// replaces the earlier one.
        /// </summary>
        readonly ConcurrentDictionary<string, WeakReference> _registrations = new ConcurrentDictionary<string, WeakReference>();
        /// <summary>
        /// Pending callbacks, kept only for routed handlers and keyed by request id.
        /// </summary>
        readonly ConcurrentDictionary<Guid, IServerCommandResultCallback> _processingCommands = new ConcurrentDictionary<Guid, IServerCommandResultCallback>();

        public event Action<string> HandlerUnavailable;

        public IDisposable RegisterCommandHandler(string commandName, IServerCommandHandler handler)
        {
            var reference = new WeakReference(handler);
            _registrations[commandName] = reference;
            return new ServerCommandRegistration(() =>
            {
                // Removal matches both the key and the reference, so disposing a registration that
                // was replaced leaves the newer one in place and raises no event.
                if (_registrations.TryRemove(new KeyValuePair<string, WeakReference>(commandName, reference)))
                    HandlerUnavailable?.Invoke(commandName);
            });
        }

        public void CancelCommand(Guid requestId)
        {
            // Once the pending entry is dropped, any later result for this id is discarded.
            _processingCommands.TryRemove(requestId, out _);
        }

        public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            if (_processingCommands.TryRemove(requestId, out var resultCallback))
                resultCallback.NotifyCommandResult(requestId, data, result);
        }

        public void InvokeCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback)
        {
            PersistedInputValidator.String(
                commandName, PersistedInputValidator.MaxCommandNameLength, nameof(commandName));
            PersistedInputValidator.Bytes(
                data, PersistedInputValidator.MaxBinaryBytes, nameof(data));
            if (!_registrations.TryGetValue(commandName, out var reference))
                throw new PilotServerException("Command " + commandName + " handler is not registered");

            // A handler that has been garbage collected counts as unregistered.
            if (!(reference.Target is IServerCommandHandler handler))
                throw new PilotServerException("Command " + commandName + " handler is not registered");

            // Routed handlers get this service as their result callback, so the result comes back
            // through NotifyCommandResult and the pending entry. Other handlers get the caller's
            // callback directly. A request id that is already pending is refused.
            var routed = handler is IServerCommandResultRoutedHandler;
            if (routed && !_processingCommands.TryAdd(requestId, resultCallback))
                throw new PilotServerException("Command " + commandName + " request id is already in use");

            try
            {
                handler.HandleCommand(commandName, requestId, data, routed ? (IServerCommandResultCallback)this : resultCallback);
            }
            catch
            {
                // Only the entry added above is removed, matched by its callback, and the
                // handler's exception is replaced by a generic one.
                if (routed)
                    _processingCommands.TryRemove(new KeyValuePair<Guid, IServerCommandResultCallback>(requestId, resultCallback));
                throw new PilotServerException("Command " + commandName + " handler is not responding");
            }
        }

        public void Dispose()
        {
        }
    }

    class RedisServerCommandService : IServerCommandService, IRedisCommandApiInvokeListener, IRedisCommandApiResultListener, IRedisCommandApiHandlerRegistered
    {
        public static readonly ILog Logger = LogManager.GetLogger(typeof(RedisServerCommandService));

        /// <summary>
        /// Holds the Redis subscriptions and the refresh timer, which Dispose releases together.
        /// </summary>
        readonly List<IDisposable> _disposables = new List<IDisposable>();
        readonly IRedisDatabaseManager _redisDatabaseManager;
        /// <summary>
        /// Guards the local handler map and pairs each of its reads and updates with the matching
        /// Redis check.
        /// </summary>
        readonly object _registrationLock = new object();
        readonly ConcurrentProcessedCommands _processingCommands = new ConcurrentProcessedCommands();
        /// <summary>
        /// Handlers registered on this node, each tagged with the identity it published to Redis.
        /// </summary>
        readonly Dictionary<string, ServerCommandApiHandler> _availableOnNodeCommandHandlers = new Dictionary<string, ServerCommandApiHandler>();

        /// <summary>
        /// Requests invoked from this node, indexed by request id and by command name so they can
        /// be sent again when command ownership changes; one lock keeps all three maps consistent.
        /// </summary>
        internal class ConcurrentProcessedCommands
        {
            readonly Dictionary<Guid, IServerCommandResultCallback> _processing = new Dictionary<Guid, IServerCommandResultCallback>();
            readonly Dictionary<string, HashSet<ServerCommandApiRequest>> _processingCommands = new Dictionary<string, HashSet<ServerCommandApiRequest>>();
            readonly Dictionary<Guid, string> _requestIdToCommandName = new Dictionary<Guid, string>();
            readonly object _lock = new object();

            public void AddCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback)
            {
                lock (_lock)
                {
                    // A reused request id overwrites its callback and its command name.
                    _processing[requestId] = resultCallback;
                    _requestIdToCommandName[requestId] = commandName;

                    if (!_processingCommands.TryGetValue(commandName, out var requests))
                    {
                        requests = new HashSet<ServerCommandApiRequest>();
                        _processingCommands[commandName] = requests;
                    }

                    requests.Add(new ServerCommandApiRequest(requestId, data));
                }
            }

            public bool TryRemove(Guid processId, out IServerCommandResultCallback resultCallback)
            {
                lock (_lock)
                {
                    // This succeeds only when the id is found in all three maps; the per-command
                    // set stays in the map even after it becomes empty.
                    if (_processing.TryGetValue(processId, out resultCallback) &&
                        _requestIdToCommandName.TryGetValue(processId, out var commandName) &&
                        _processingCommands.TryGetValue(commandName, out var requests))
                    {
                        requests.Remove(new ServerCommandApiRequest(processId));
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
                    // A copy is returned so that callers can remove and re-add requests while they
                    // walk through it.
                    return _processingCommands.TryGetValue(commandName, out var requests) ? requests.ToList() : new List<ServerCommandApiRequest>();
                }
            }
        }

        public event Action<string> HandlerUnavailable;

        public RedisServerCommandService(IRedisDatabaseManager redisDatabaseManager)
        {
            _redisDatabaseManager = redisDatabaseManager;
            _disposables.Add(_redisDatabaseManager.Subscribe((IRedisCommandApiResultListener)this));
            _disposables.Add(_redisDatabaseManager.Subscribe((IRedisCommandApiInvokeListener)this));
            _disposables.Add(_redisDatabaseManager.Subscribe((IRedisCommandApiHandlerRegistered)this));
            // The first refresh runs at once and then every half of the expiration timeout; a
            // 30-second timeout gives a period of 15000 ms.
            _disposables.Add(new System.Threading.Timer(RefreshSupportedCommands, null, 0, (int)(_redisDatabaseManager.ExpirationTimeout.TotalMilliseconds/2)));
        }

        public IDisposable RegisterCommandHandler(string commandName, IServerCommandHandler handler)
        {
            // A fresh identity for each registration lets later checks tell it apart from any
            // other registration of the same name, on this node or on another.
            var handlerIdentity = Guid.NewGuid();
            var entry = new ServerCommandApiHandler(handlerIdentity, new WeakReference(handler));
            var redisDbManager = _redisDatabaseManager;
            lock (_registrationLock)
            {
                _availableOnNodeCommandHandlers[commandName] = entry;
                redisDbManager.SetSupportedCommand(commandName, handlerIdentity);
            }

            // The notice goes to other nodes through Redis and is also handled here, so pending
            // requests for this command are checked again everywhere.
            redisDbManager.NotifyCommandHandlerRegistered(commandName);
            HandleLocalEvent(() => OnServerCommandHandlerRegistered(commandName));

            return new ServerCommandRegistration(() =>
            {
                var removedLastHandler = false;
                Guid supportedIdentity = default;
                lock (_registrationLock)
                {
                    // Only the entry created by this call is removed; if a newer local
                    // registration has replaced it, disposal does nothing.
                    if (_availableOnNodeCommandHandlers.TryGetValue(commandName, out var current) &&
                        ReferenceEquals(current, entry))
                    {
                        _availableOnNodeCommandHandlers.Remove(commandName);
                        // The handler counts as gone when RemoveSupportedCommand returns true or
                        // Redis no longer reports the command as supported.
                        removedLastHandler = redisDbManager.RemoveSupportedCommand(commandName, handlerIdentity) ||
                                             !redisDbManager.IsCommandSupported(commandName, ref supportedIdentity);
                    }
                }

                if (removedLastHandler)
                {
                    // The same notice is broadcast, and any receiver that finds no supporter
                    // raises HandlerUnavailable.
                    redisDbManager.NotifyCommandHandlerRegistered(commandName);
                    HandleLocalEvent(() => OnServerCommandHandlerRegistered(commandName));
                }
            });
        }

        public void CancelCommand(Guid requestId)
        {
            _processingCommands.TryRemove(requestId, out _);
        }

        public void InvokeCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback)
        {
            PersistedInputValidator.String(
                commandName, PersistedInputValidator.MaxCommandNameLength, nameof(commandName));
            PersistedInputValidator.Bytes(
                data, PersistedInputValidator.MaxBinaryBytes, nameof(data));
            Guid handlerIdentity = default;
            // This only checks that some node supports the command; the identity read back is not
            // used here.
            if (!_redisDatabaseManager.IsCommandSupported(commandName, ref handlerIdentity))
                throw new PilotServerException($"Command {commandName} handler is not registered");

            // The pending entry is added before publishing, so a result that comes back quickly
            // finds its callback.
            _processingCommands.AddCommand(commandName, requestId, data, resultCallback);
            _redisDatabaseManager.NotifyServerCommandInvoked(commandName, requestId, data);
            // The invocation is also applied locally, so a handler registered on this node is
            // reached too.
            HandleLocalEvent(() => OnServerCommandInvoked(commandName, requestId, data));
        }

        public void OnServerCommandInvoked(string commandName, Guid requestId, byte[] data)
        {
            PersistedInputValidator.String(
                commandName, PersistedInputValidator.MaxCommandNameLength, nameof(commandName));
            PersistedInputValidator.Bytes(
                data, PersistedInputValidator.MaxBinaryBytes, nameof(data));

            ServerCommandApiHandler entry;
            var redisDbManager = _redisDatabaseManager;
            Guid handlerIdentity = default;
            lock (_registrationLock)
            {
                // Only the node whose local identity equals the identity held in Redis runs the
                // handler; every other node returns without doing anything.
                if (!_availableOnNodeCommandHandlers.TryGetValue(commandName, out entry) ||
                    !redisDbManager.IsCommandSupported(commandName, ref handlerIdentity) ||
                    entry.Identity != handlerIdentity)
                {
                    return;
                }
            }

            if (!(entry.Reference.Target is IServerCommandHandler handler))
                throw new PilotServerException($"Command {commandName} handler is not registered");

            try
            {
                // The handler gets this service as its result callback, so its result goes out
                // through NotifyCommandResult.
                handler.HandleCommand(commandName, requestId, data, this);
            }
            catch
            {
                throw new PilotServerException($"Command {commandName} handler is not responding");
            }
        }

        public void OnServerCommandProcessed(Guid requestId, byte[] data, ServerCommandResult result)
        {
            // Only the node that holds the pending request finds it, and that node calls the
            // original callback once.
            if (_processingCommands.TryRemove(requestId, out var resultCallback))
                resultCallback.NotifyCommandResult(requestId, data, result);
        }

        public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            // The result is published and also applied locally, because the caller may be on this
            // node.
            _redisDatabaseManager.NotifyServerCommandResult(requestId, data, result);
            HandleLocalEvent(() => OnServerCommandProcessed(requestId, data, result));
        }

        /// <summary>
        /// Checks one command again after any registration or removal notice. Under the lock it
        /// reads the current owner from Redis and drops a local entry whose identity no longer
        /// matches. If there is no owner, HandlerUnavailable is raised; otherwise every request
        /// pending here for the command is sent again. Example: a request invoked on node A, whose
        /// handler on node B was removed, is invoked again once node C registers.
        /// </summary>
        public void OnServerCommandHandlerRegistered(string commandName) 
        {
            bool notFound;
            var redisDbManager = _redisDatabaseManager;
            Guid handlerIdentity = default;
            lock (_registrationLock)
            {
                notFound = !redisDbManager.IsCommandSupported(commandName, ref handlerIdentity);
                if (!notFound)
                {
                    if (_availableOnNodeCommandHandlers.TryGetValue(commandName, out var entry) &&
                        entry.Identity != handlerIdentity)
                    {
                        _availableOnNodeCommandHandlers.Remove(commandName);
                    }
                }
            }

            if (notFound)
            {
                HandlerUnavailable?.Invoke(commandName);
            }
            else
            {
                foreach (var request in _processingCommands.GetCommandList(commandName))
                {
                    // Removing the request first means two notices arriving together cannot both
                    // resend it; InvokeCommand adds it back as pending.
                    if (_processingCommands.TryRemove(request.ProcessId, out var resultCallback))
                    {
                        try
                        {
                            InvokeCommand(commandName, request.ProcessId, request.Data, resultCallback);
                        }
                        catch (Exception e)
                        {
                            // Kept pending so a later ownership change can send it again.
                            _processingCommands.AddCommand(commandName, request.ProcessId, request.Data, resultCallback);
                            Logger.Error(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Errors from locally applied events are logged rather than thrown, so the caller goes on
        /// after a local failure.
        /// </summary>
        static void HandleLocalEvent(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void RefreshSupportedCommands(object state)
        {
            try
            {
                var redisDbManager = _redisDatabaseManager;
                lock (_registrationLock)
                {
                    // A copy is walked because entries are removed during the loop; a registration
                    // that Redis will not refresh is dropped locally and stops handling
                    // invocations.
                    foreach (var entry in _availableOnNodeCommandHandlers.ToList())
                    {
                        if (!redisDbManager.RefreshSupportedCommand(entry.Key, entry.Value.Identity))
                            _availableOnNodeCommandHandlers.Remove(entry.Key);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged here because an unhandled exception on a timer thread ends
                // the process.
                Logger.Error(e);
            }
        }

        public void Dispose()
        {
            foreach (IDisposable disposable in _disposables)
            {
                disposable.Dispose();
            }
        }
    }

    sealed class ServerCommandRegistration : IDisposable
    {
        readonly Action _dispose;
        int _disposed;

        public ServerCommandRegistration(Action dispose)
        {
            _dispose = dispose;
        }

        public void Dispose()
        {
            // Exchange makes the removal run at most once, even when Dispose is called repeatedly
            // or from several threads at once.
            if (System.Threading.Interlocked.Exchange(ref _disposed, 1) == 0)
                _dispose();
        }
    }
}
