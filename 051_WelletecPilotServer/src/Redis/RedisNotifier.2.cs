/*
 * Implements the local notification interfaces by publishing each call through the Redis database
 * manager rather than reaching clients directly. Each method wraps its arguments in a Redis
 * message, or passes the changeset as is. RedisCallbackPool has a like-named callback for each
 * publish call.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Redis
{
    /// <summary>
    /// Рассылает другим серверам сообщения об изменениях
    /// </summary>
    internal class RedisNotifier : IRedisNotifier, INotificationServiceRegistry,INotificationService, IPersonNotifier
    {
        private readonly IRedisDatabaseManager _redisManager;

        public RedisNotifier(IRedisDatabaseManager redisManager)
        {
            _redisManager = redisManager;
        }

        /// <summary>
        /// The database argument is ignored in the four NotifyChangeset overloads, and only the
        /// changeset is published.
        /// </summary>
        public void NotifyChangeset(string database, DChangeset changeset)
        {
            _redisManager.NotifyChangesetProcessed(changeset);
        }

        public void NotifyChangeset(string database, PersonChangeset changeset)
        {
            _redisManager.NotifyPeopleChanged(changeset);
        }

        public void NotifyChangeset(string database, OrganisationUnitChangeset changeset)
        {
            _redisManager.NotifyOrgUnitsChanged(changeset);
        }

        public void NotifyChangeset(string database, DMetadataChangeset changeset)
        {
            _redisManager.NotifyMetadataChanged(changeset);
        }

        public void NotifyCustomNotification(string database, string name, Predicate<string> tokenFilter, byte[] data)
        {
            // Only the name and data are published and the token filter is dropped. The receiving
            // RedisCallbackPool builds its own filter.
            _redisManager.NotifyCustomNotification(new RedisCustomNotificationData(name, data));
        }

        public void NotifySettingsChangeset(string database, List<string> logins, DSettingsChange settingsChange)
        {
            // Here the database name travels inside the message, since the receiver reads it from
            // data.Database.
            _redisManager.NotifySettingsChangeNotification(new RedisSettingChangeNotificationData(database, logins, settingsChange));
        }

        public void NotifyRuleMatched(string database, Guid rule, DChangesetData changesetData)
        {
            _redisManager.NotifyRuleMatched(new RedisRuleData(rule, changesetData));
        }

        /// <summary>
        /// Both unregister calls do nothing, because this class keeps no client registrations.
        /// </summary>
        public void UnregisterClients(string database)
        {
        }

        public void UnregisterClientByLogin(string databaseName, string login)
        {
        }

        public Task NotifyAsync(string databaseName, int personId, DNotificationChangeset changeset)
        {
            // Returns an already completed task once the publish call has returned.
            _redisManager.NotifyNotification(new RedisNotificationData(personId, changeset));
            return Task.CompletedTask;
        }

        public ValueTask DisposeAsync()
        {
            // Nothing to release, and the default ValueTask is already completed.
            return default;
        }
    }
}
