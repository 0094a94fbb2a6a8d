/*
 * Adapts one callback pool to the notification, registry and controller interfaces at once. Init
 * keeps the pool and wraps it in a NotificationDispatcher, so notifications take the Redis-aware
 * fan-out while registering and unregistering talk straight to the pool. Init must run before any
 * other member, since both fields stay null until then.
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
    class NotificationDispatcherCallback : ICallbackPool, INotificationServiceRegistry, INotificationService, INotificationController
    {
        private ICallbackPool _callbackPool;
        private INotificationService _notificationServiceRegistry;

        public void Init(ICallbackPool callbackPool, IDatabaseProvider databaseProvider)
        {
            _callbackPool = callbackPool;
            // The pool is passed as both the local notification service and the controller, so
            // stream closing started by the dispatcher lands in the pool and not back in this
            // object.
            var dispatcher = new NotificationDispatcher(callbackPool, databaseProvider, callbackPool);

            // Typed as INotificationService, so only the notify methods go through the dispatcher.
            _notificationServiceRegistry = dispatcher;
        }

        public void RegisterCallback(string database, string login, string token, Guid sessionId,
            IServerCallback callback, List<UserSession> userSessions)
        {
            _callbackPool.RegisterCallback(database, login, token, sessionId, callback, userSessions);
        }

        public void UnregisterCallback(IServerCallback callback)
        {
            _callbackPool.UnregisterCallback(callback);
        }

        public void NotifyChangeset(string database, DChangeset changeset)
        {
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

        /// <summary>
        /// Casts the pool directly and bypasses the dispatcher, so no Redis notifier is told; a
        /// pool without INotificationServiceRegistry throws InvalidCastException.
        /// </summary>
        public void UnregisterClients(string database)
        {
            ((INotificationServiceRegistry)_callbackPool).UnregisterClients(database);
        }

        public void UnregisterClientByLogin(string databaseName, string login)
        {
            ((INotificationServiceRegistry)_callbackPool).UnregisterClientByLogin(databaseName, login);
        }

        /// <summary>
        /// Closing by session id is not offered by this type and always throws
        /// NotSupportedException.
        /// </summary>
        public NotificationCloseResult CloseSessionStreams(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both controller overloads that take a database name map onto unregistering in the pool.
        /// </summary>
        public void CloseSessionStreams(string database)
        {
            UnregisterClients(database);
        }

        public void CloseSessionStreams(string databaseName, string login)
        {
            UnregisterClientByLogin(databaseName, login);
        }
    }
}
