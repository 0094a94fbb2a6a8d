/*
 * Spreads server notifications to two destinations. For each notification, NotificationDispatcher
 * looks up the named database and first hands the notification to that database's Redis notifier,
 * if it has a RedisProcessor. It then always hands it to the local notification service. Closing
 * clients goes through a notification controller. NotificationDispatcherCallback is a facade that
 * needs Init to be called before any other member. Init stores the callback pool and builds a
 * NotificationDispatcher that uses that same pool as both its local service and its controller.
 * The facade's notify methods go through that dispatcher, while registration and unregistration go
 * straight to the pool and skip Redis.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.Server
{
    class NotificationDispatcher : INotificationServiceRegistry, INotificationService
    {
        /// <summary>
        /// Looked up on every call to find the per-database Redis processor.
        /// </summary>
        private readonly IDatabaseProvider _databaseProvider;
        /// <summary>
        /// Used only to close session streams, either for a whole database or for one login.
        /// </summary>
        private readonly INotificationController _notificationController;
        /// <summary>
        /// The in-process delivery path, called after the Redis notifier on every notify method.
        /// </summary>
        private readonly INotificationService _notificationService;

        public NotificationDispatcher(INotificationService notificationService, IDatabaseProvider databaseProvider, INotificationController notificationController)
        {
            _notificationService = notificationService;
            _databaseProvider = databaseProvider;
            _notificationController = notificationController;
        }

        public void NotifyChangeset(string database, DChangeset changeset)
        {
            // The database name must resolve through the provider. RedisProcessor may be null, and
            // in that case only local delivery happens.
            var currentDatabase = _databaseProvider.GetDatabase(database);
            currentDatabase.RedisProcessor?.Notifier.NotifyChangeset(database, changeset);
            // Redis is notified before local clients, so an exception from the Redis notifier
            // stops the local call from running.
            _notificationService.NotifyChangeset(database, changeset);
        }

        public void NotifyChangeset(string database, PersonChangeset changeset)
        {
            var currentDatabase = _databaseProvider.GetDatabase(database);
            currentDatabase.RedisProcessor?.Notifier.NotifyChangeset(database, changeset);
            // Same two-step delivery as for document changesets, here for person changes.
            _notificationService.NotifyChangeset(database, changeset);
        }

        public void NotifyChangeset(string database, OrganisationUnitChangeset changeset)
        {
            var currentDatabase = _databaseProvider.GetDatabase(database);
            currentDatabase.RedisProcessor?.Notifier.NotifyChangeset(database, changeset);
            // Same two-step delivery, here for organisation unit changes.
            _notificationService.NotifyChangeset(database, changeset);
        }

        public void NotifyChangeset(string database, DMetadataChangeset changeset)
        {
            var currentDatabase = _databaseProvider.GetDatabase(database);
            currentDatabase.RedisProcessor?.Notifier.NotifyChangeset(database, changeset);
            // Same two-step delivery, here for metadata changes.
            _notificationService.NotifyChangeset(database, changeset);
        }

        public void NotifyCustomNotification(string database, string name, Predicate<string> tokenFilter, byte[] data)
        {
            var currentDatabase = _databaseProvider.GetDatabase(database);
            currentDatabase.RedisProcessor?.Notifier.NotifyCustomNotification(database, name, tokenFilter, data);
            // The token filter and payload are passed unchanged to both destinations. Each
            // destination applies the filter on its own side.
            _notificationService.NotifyCustomNotification(database, name, tokenFilter, data);
        }

        public void NotifySettingsChangeset(string databaseName, List<string> logins, DSettingsChange settingsChange)
        {
            var db = _databaseProvider.GetDatabase(databaseName);
            db.RedisProcessor?.Notifier.NotifySettingsChangeset(databaseName, logins, settingsChange);

            // The same logins list instance goes to both destinations.
            _notificationService.NotifySettingsChangeset(databaseName, logins, settingsChange);
        }

        public void NotifyRuleMatched(string database, Guid ruleId, DChangesetData data)
        {
            var currentDatabase = _databaseProvider.GetDatabase(database);
            currentDatabase.RedisProcessor?.Notifier.NotifyRuleMatched(database, ruleId, data);
            _notificationService.NotifyRuleMatched(database, ruleId, data);
        }

        public void UnregisterClients(string database)
        {
            // Closing all clients of a database is not published to Redis. Only the local session
            // streams are closed.
            _notificationController.CloseSessionStreams(database);
        }

        public void UnregisterClientByLogin(string databaseName, string login)
        {
            var db = _databaseProvider.GetDatabase(databaseName);
            // A per-login unregister is published to Redis first, then that login's local streams
            // are closed.
            db.RedisProcessor?.Notifier.UnregisterClientByLogin(databaseName, login);
            _notificationController.CloseSessionStreams(databaseName, login);
        }
    }

    /// <summary>
    /// Implements four interfaces, so a single instance can be handed out as the callback pool,
    /// registry, controller and notification service.
    /// </summary>
    class NotificationDispatcherCallback : ICallbackPool, INotificationServiceRegistry, INotificationController, INotificationService
    {
        /// <summary>
        /// Null until Init runs. Every pool-facing member dereferences it.
        /// </summary>
        private ICallbackPool _callbackPool;
        private INotificationService _notificationServiceRegistry;

        public void Init(ICallbackPool callbackPool, IDatabaseProvider databaseProvider)
        {
            _callbackPool = callbackPool;
            // The pool is passed twice, once as INotificationService and once as
            // INotificationController, so it must implement both.
            _notificationServiceRegistry = new NotificationDispatcher(callbackPool, databaseProvider, callbackPool);
        }

        public void RegisterCallback(string database, string login, string token, Guid sessionId, IServerCallback callback,
            List<UserSession> userSessions)
        {
            // Registration goes straight to the pool and has no Redis side.
            _callbackPool.RegisterCallback(database, login, token, sessionId, callback, userSessions);
        }

        public void UnregisterCallback(IServerCallback callback)
        {
            _callbackPool.UnregisterCallback(callback);
        }

        public void NotifyChangeset(string database, DChangeset changeset)
        {
            // Going through the dispatcher makes this notification reach Redis as well as the
            // pool.
            _notificationServiceRegistry.NotifyChangeset(database, changeset);
        }

        public void NotifyChangeset(string database, PersonChangeset changeset)
        {
            _notificationServiceRegistry.NotifyChangeset(database, changeset);
        }

        public void NotifyChangeset(string database, OrganisationUnitChangeset changeset)
        {
            _notificationServiceRegistry.NotifyChangeset(database, changeset);
        }

        public void NotifyChangeset(string database, DMetadataChangeset changeset)
        {
            _notificationServiceRegistry.NotifyChangeset(database, changeset);
        }

        public void NotifyCustomNotification(string database, string name, Predicate<string> tokenFilter, byte[] data)
        {
            _notificationServiceRegistry.NotifyCustomNotification(database, name, tokenFilter, data);
        }

        public void NotifySettingsChangeset(string database, List<string> logins, DSettingsChange settingsChange)
        {
            _notificationServiceRegistry.NotifySettingsChangeset(database, logins, settingsChange);
        }

        public void NotifyRuleMatched(string database, Guid ruleId, DChangesetData data)
        {
            _notificationServiceRegistry.NotifyRuleMatched(database, ruleId, data);
        }

        public void UnregisterClients(string database)
        {
            // Goes straight to the pool, so, unlike the dispatcher's per-login path, nothing is
            // published to Redis.
            _callbackPool.UnregisterClients(database);
        }

        public void UnregisterClientByLogin(string databaseName, string login)
        {
            _callbackPool.UnregisterClientByLogin(databaseName, login);
        }

        public NotificationCloseResult CloseSessionStreams(Guid sessionId)
        {
            // Closing by session id is not supported here and throws for any id.
            throw new NotSupportedException();
        }

        public void CloseSessionStreams(string database)
        {
            // A database-wide stream close is mapped onto the pool's UnregisterClients.
            UnregisterClients(database);
        }

        public void CloseSessionStreams(string databaseName, string login)
        {
            // A per-login stream close is mapped onto the pool's UnregisterClientByLogin, again
            // without Redis.
            UnregisterClientByLogin(databaseName, login);
        }
    }
}
