/*
 * Declares the contract for a disposable Redis service covering a connection check, changeset
 * hand-off, per-object access records, database state, publishing many kinds of change and message
 * notifications, listener registration, and key and channel inspection. Callers get the data types
 * from the pilot's data classes and DTO namespaces, and the key types from StackExchange.Redis.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector.Dto;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Интерфейс менеджера Redis
    /// </summary>
    public interface IRedisManager : IDisposable
    {
        bool IsConnected();

        RedisChangesetData GetChangesetForProcessing();

        void NotifyChangesetProcessingCompleted(DatabaseAnswer<RedisDatabaseChangeResultData> data);

        /// <summary>
        /// Access records are read, replaced and deleted per object, keyed only by its Guid.
        /// </summary>
        List<AccessRecord> GetAccessRecords(Guid objectId);
        void SetAccessRecords(Guid objectId, List<AccessRecord> accessRecords);
        void DeleteAccessRecords(Guid objectId);

        /// <summary>
        /// The nullable return lets callers tell a missing state apart from any DatabaseState
        /// value.
        /// </summary>
        DatabaseState? GetDatabaseState();
        void SetDatabaseState(DatabaseState state);
        void NotifyChangesetCreated(RedisChangesetData changeset);

        void NotifyChangesetProcessed(DChangeset data);
        void NotifyMetadataChanged(DMetadataChangeset data);
        void NotifyPeopleChanged(PersonChangeset data);
        void NotifyOrgUnitsChanged(OrganisationUnitChangeset data);
        void NotifyAccessChanged(Guid objectId);
        void NotifyNotifications(RedisNotificationData data);
        void NotifyCustomNotification(RedisCustomNotificationData data);
        void NotifyMessageSent(RedisMessageSentData data);
        void NotifyMessageTyping(RedisMessageTypingData data);
        void NotifyDatabaseStateChanged(RedisDatabaseStateData data);

        /// <summary>
        /// Overloads are chosen by the listener's static type, so an object implementing several
        /// listener interfaces needs a cast to pick one.
        /// </summary>
        void AddListener(IRedisCallbackListener listener);
        void RemoveListener(IRedisCallbackListener listener);

        void AddListener(IRedisMessagesListener messagesListener);
        void RemoveListener(IRedisMessagesListener messagesListener);

        void AddListener(IRedisChangesetsListener changesetsListener);
        void RemoveListener(IRedisChangesetsListener changesetsListener);

        void AddListener(IRedisChangesetProcessingListener changesetProcessingListener);
        void RemoveListener(IRedisChangesetProcessingListener changesetProcessingListener);

        void AddListener(IRedisDatabaseStateListener databaseStateListener);
        void RemoveListener(IRedisDatabaseStateListener databaseStateListener);

        /// <summary>
        /// Keys come grouped by their Redis data type.
        /// </summary>
        IReadOnlyDictionary<RedisType, List<RedisKey>> GetKeys();
        IEnumerable<string> GetChannels();
        /// <summary>
        /// Takes no filter, so callers cannot choose which keys it targets.
        /// </summary>
        void DeleteKeys();
    }
}
