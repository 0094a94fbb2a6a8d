/*
 * Publishes this server's notifications to Redis. On the receiving side, RedisCallbackPool
 * subscribes to a database's Redis manager and passes the messages on. Each Notify method wraps
 * its payload in the matching Redis DTO and hands it to the single IRedisDatabaseManager given at
 * construction. The database name argument is dropped, except for settings changes, where it
 * travels inside the message. The client registry methods and DisposeAsync do nothing, since the
 * object holds only the manager.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core;
using System;

namespace Welletec.Pilot.Server.Redis
{
    class RedisNotifier : IRedisNotifier, INotificationServiceRegistry
    {
        private readonly IRedisDatabaseManager _redisManager;

        public RedisNotifier(IRedisDatabaseManager redisManager)
        {
            _redisManager = redisManager;
        }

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
            // The token filter is not sent. The receiving RedisCallbackPool builds its own filter
            // from the notification name.
            _redisManager.NotifyCustomNotification(new RedisCustomNotificationData(name, data));
        }

        public void NotifySettingsChangeset(string database, List<string> logins, DSettingsChange settingsChange)
        {
            // The database name goes inside the message, so the receiver uses it instead of its
            // own database name.
            _redisManager.NotifySettingsChangeNotification(new RedisSettingChangeNotificationData(database, logins, settingsChange));
        }

        public void NotifyRuleMatched(string database, Guid rule, DChangesetData changesetData)
        {
            _redisManager.NotifyRuleMatched(new RedisRuleData(rule, changesetData));
        }

        public void UnregisterClients(string database)
        {
        }

        public void UnregisterClientByLogin(string databaseName, string login)
        {
        }

        /// <summary>
        /// Publishing is synchronous, and the returned task is already complete.
        /// </summary>
        public Task NotifyAsync(string databaseName, int personId, DNotificationChangeset changeset)
        {
            _redisManager.NotifyNotification(new RedisNotificationData(personId, changeset));
            return Task.CompletedTask;
        }

        public ValueTask DisposeAsync()
        {
            return new ValueTask();
        }
    }
}
