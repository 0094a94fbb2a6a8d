/*
 * Fans each server notification out to two targets: the Redis notifier of the named database, when
 * that database has a Redis processor, and the local notification service given at construction.
 * Every notify method looks the database up by name, forwards to Redis first, then passes the same
 * arguments to the local service. Unregistering goes through the notification controller, which
 * closes session streams; only per-login unregistering also reaches Redis.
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
        /// Resolves a database name to its database object on every call; nothing is cached here.
        /// </summary>
        private IDatabaseProvider _databaseProvider;
        private readonly INotificationController _notificationController;
        /// <summary>
        /// Local delivery target; it receives every notification after the Redis notifier, if there
        /// is one.
        /// </summary>
        private INotificationService _notificationService;

        public NotificationDispatcher(INotificationService notificationService,
            IDatabaseProvider databaseProvider, INotificationController notificationController)
        {
            _notificationService = notificationService;
            _databaseProvider = databaseProvider;
            _notificationController = notificationController;
        }

        public void NotifyChangeset(string database, DChangeset changeset)
        {
            var db = _databaseProvider.GetDatabase(database);
            // A database without a Redis processor is served only by the local service. The
            // notifier is cast to INotificationService, so a notifier that does not implement it
            // throws InvalidCastException. If the Redis call throws, the local service is not
            // called.
            if (db.RedisProcessor != null)
            {
                ((INotificationService)db.RedisProcessor.Notifier).NotifyChangeset(database, changeset);
            }

            _notificationService.NotifyChangeset(database, changeset);
        }

        public void NotifyChangeset(string database, PersonChangeset changeset)
        {
            var db = _databaseProvider.GetDatabase(database);
            if (db.RedisProcessor != null)
            {
                ((INotificationService)db.RedisProcessor.Notifier).NotifyChangeset(database, changeset);
            }

            _notificationService.NotifyChangeset(database, changeset);
        }

        public void NotifyChangeset(string database, OrganisationUnitChangeset changeset)
        {
            var db = _databaseProvider.GetDatabase(database);
            if (db.RedisProcessor != null)
            {
                ((INotificationService)db.RedisProcessor.Notifier).NotifyChangeset(database, changeset);
            }

            _notificationService.NotifyChangeset(database, changeset);
        }

        public void NotifyChangeset(string database, DMetadataChangeset changeset)
        {
            var db = _databaseProvider.GetDatabase(database);
            if (db.RedisProcessor != null)
            {
                ((INotificationService)db.RedisProcessor.Notifier).NotifyChangeset(database, changeset);
            }

            _notificationService.NotifyChangeset(database, changeset);
        }

        /// <summary>
        /// The same tokenFilter delegate and data array are handed to both targets.
        /// </summary>
        public void NotifyCustomNotification(string database, string name, Predicate<string> tokenFilter, byte[] data)
        {
            var db = _databaseProvider.GetDatabase(database);
            if (db.RedisProcessor != null)
            {
                ((INotificationService)db.RedisProcessor.Notifier).NotifyCustomNotification(database, name,
                    tokenFilter, data);
            }

            _notificationService.NotifyCustomNotification(database, name, tokenFilter, data);
        }

        public void NotifySettingsChangeset(string databaseName, List<string> logins, DSettingsChange settingsChange)
        {
            var db = _databaseProvider.GetDatabase(databaseName);
            if (db.RedisProcessor != null)
            {
                ((INotificationService)db.RedisProcessor.Notifier).NotifySettingsChangeset(databaseName, logins,
                    settingsChange);
            }

            _notificationService.NotifySettingsChangeset(databaseName, logins, settingsChange);
        }

        public void NotifyRuleMatched(string database, Guid ruleId, DChangesetData data)
        {
            var db = _databaseProvider.GetDatabase(database);
            if (db.RedisProcessor != null)
            {
                ((INotificationService)db.RedisProcessor.Notifier).NotifyRuleMatched(database, ruleId, data);
            }

            _notificationService.NotifyRuleMatched(database, ruleId, data);
        }

        /// <summary>
        /// Closes all local session streams for the database; unlike UnregisterClientByLogin it
        /// sends nothing to Redis.
        /// </summary>
        public void UnregisterClients(string database)
        {
            _notificationController.CloseSessionStreams(database);
        }

        public void UnregisterClientByLogin(string databaseName, string login)
        {
            var db = _databaseProvider.GetDatabase(databaseName);
            // Redis is told through INotificationServiceRegistry before the controller closes that
            // login's local streams.
            if (db.RedisProcessor != null)
            {
                ((INotificationServiceRegistry)db.RedisProcessor.Notifier).UnregisterClientByLogin(databaseName,
                    login);
            }

            _notificationController.CloseSessionStreams(databaseName, login);
        }
    }
}
