/*
 * Bridges server commands across processes through Redis. A handler registered locally is
 * announced to Redis as a supported command. InvokeCommand publishes a request that a subscribed
 * service receives in OnServerCommandInvoked and hands to its local handler. Results come back
 * through OnServerCommandProcessed, which matches them by request id to the callback stored at
 * invoke time. A timer keeps re-announcing local registrations, and Dispose ends both
 * subscriptions and the timer.
 */
using System.Collections.Concurrent;
using System.Threading;
using Welletec.Pilot.DataClasses;
using System;
using log4net;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    internal class RedisServerCommandService : IServerCommandService, IRedisCommandApiInvokeListener, IRedisCommandApiResultListener, IDisposable
    {
        private readonly IRedisDatabaseManager _redisDatabaseManager;
        private readonly IDisposable _redisResultSubscription;
        private readonly IDisposable _redisInvokeSubscription;
        private readonly IDisposable _commandsActualizer;
        /// <summary>
        /// Handlers are held only weakly, so a registration does not keep its handler alive; a
        /// later registration under the same name replaces the earlier one.
        /// </summary>
        private readonly ConcurrentDictionary<string, WeakReference> _registrations = new ConcurrentDictionary<string, WeakReference>();
        /// <summary>
        /// Callbacks waiting for a result, keyed by request id; an entry is removed when its result
        /// is processed.
        /// </summary>
        protected readonly ConcurrentDictionary<Guid, IServerCallback> _processing = new ConcurrentDictionary<Guid, IServerCallback>();

        public RedisServerCommandService(IRedisDatabaseManager redisDatabaseManager)
        {
            _redisDatabaseManager = redisDatabaseManager;
            _redisResultSubscription = _redisDatabaseManager.Subscribe((IRedisCommandApiResultListener)this);
            _redisInvokeSubscription = _redisDatabaseManager.Subscribe((IRedisCommandApiInvokeListener)this);
            // Due time 0 announces at once; the period is half of ExpirationTimeout (a 60 s
            // timeout gives 30 s), so every registration is re-sent twice per timeout.
            _commandsActualizer = new Timer(RefreshSupportedCommands, null, 0, (int)(_redisDatabaseManager.ExpirationTimeout.TotalMilliseconds / 2));
        }

        public void RegisterCommandHandler(string commandName, IServerCommandHandler handler)
        {
            _registrations[commandName] = new WeakReference(handler);
            _redisDatabaseManager.SetSupportedCommand(commandName);
        }

        public void InvokeCommand(string commandName, Guid requestId, byte[] data, IServerCallback callback)
        {
            // Support is checked in Redis rather than in _registrations, so a command registered
            // only by another process is still accepted here.
            if (!_redisDatabaseManager.IsCommandSupported(commandName))
                throw new PilotServerException($"Command {commandName} handler is not registered");

            // Stored before publishing so a result that arrives straight away still finds its
            // callback.
            _processing[requestId] = callback;
            _redisDatabaseManager.NotifyServerCommandInvoked(commandName, requestId, data);
        }

        public void OnServerCommandInvoked(string commandName, Guid requestId, byte[] data)
        {
            // A command with no local registration is left to other subscribers and ignored here.
            if (!_registrations.TryGetValue(commandName, out var wr))
                return;

            if (!(wr.Target is IServerCommandHandler handler))
                throw new PilotServerException($"Command {commandName} handler is not registered");

            try
            {
                // No callback is passed, so the handler has to report its result through Redis
                // instead of directly.
                handler.HandleCommand(commandName, requestId, data, null);
            }
            catch
            {
                // Any exception from the handler is replaced by this one, and the original is not
                // kept.
                throw new PilotServerException($"Command {commandName} handler is not responding");
            }

        }

        public void OnServerCommandProcessed(Guid requestId, byte[] data, ServerCommandResult result)
        {
            // TryRemove delivers each request id at most once; results for ids this process never
            // invoked are ignored.
            if (_processing.TryRemove(requestId, out var callback))
            {
                callback.NotifyCommandResult(requestId, data, result);
            }
        }

        public void Dispose()
        {
            _redisResultSubscription?.Dispose();
            _redisInvokeSubscription?.Dispose();
            _commandsActualizer?.Dispose();
        }

        private void RefreshSupportedCommands(object state)
        {
            try
            {
                // Keys returns a snapshot, so a registration added during the loop may wait for
                // the next tick.
                foreach (var command in _registrations.Keys)
                {
                    _redisDatabaseManager.SetSupportedCommand(command);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that no exception leaves the timer callback.
                LogManager.GetLogger("RedisServerCommandService").Error(ex);
            }
        }
    }
}
