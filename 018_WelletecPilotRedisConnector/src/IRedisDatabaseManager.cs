using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Transport;
using StackExchange.Redis;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Represents a Redis database
    /// </summary>
    public interface IRedisDatabaseManager : IRedisManagerBase
    {
        /// <summary>
        /// Timeout for keys in Redis database
        /// </summary>
        TimeSpan ExpirationTimeout { get; }

        /// <summary>
        /// Determine if a given command is supported by any handler and if it is - set id of handler to the output parameter
        /// </summary>
        /// <param name="commandName">Name of command</param>
        /// <param name="handlerId">Output parameter - set if command supported, default value - Guid.Empty otherwise</param>
        /// <returns>Returns true if command is supported. Otherwise returns false</returns>
        bool IsCommandSupported(string commandName, out Guid handlerId);

        /// <summary>
        /// Set (update) information about supported command
        /// </summary>
        /// <param name="commandName">Name of command</param>
        /// <param name="handlerId">Id of handler of command</param>
        void SetSupportedCommand(string commandName, Guid handlerId);

        /// <summary>
        /// Refresh (update) information about supported command. If key does not exists - no action.
        /// </summary>
        /// <param name="commandName">Name of command</param>
        /// <param name="handlerId">Id of handler of command</param>
        /// <returns>Returns true if the key exists</returns>
        bool RefreshSupportedCommand(string commandName, Guid handlerId);

        /// <summary>
        /// Remove information about supported command
        /// </summary>
        /// <param name="commandName">Name of command</param>
        /// <param name="handlerId">Id of handler of command</param>
        /// <returns>Returns true if command was removed (a key with command name was deleted). Otherwise returns false</returns>
        bool RemoveSupportedCommand(string commandName, Guid handlerId);

        /// <summary>
        /// Notifies that some command was registered
        /// </summary>
        /// <param name="commandName">Name of command</param>
        void NotifyCommandHandlerRegistered(string commandName);

        ///<summary>
        /// Notifies that server command has been processed and return replay
        ///</summary>
        void NotifyServerCommandResult(Guid requestId, byte[] data, ServerCommandResult result);

        ///<summary>
        /// Notifies that server command has been invoked
        ///</summary>
        void NotifyServerCommandInvoked(string commandName, Guid requestId, byte[] data);

        /// <summary>
        /// Notify that some changes in database are processed
        /// </summary>
        /// <param name="data">Changeset data</param>
        void NotifyChangesetProcessed(DChangeset data);

        /// <summary>
        /// Notify that some changes in database are processed
        /// </summary>
        /// <param name="data">Changeset data</param>
        void NotifyChangesetProcessingCompleted(DChangesetData data);

        /// <summary>
        /// Notifies that some metadata changed
        /// </summary>
        /// <param name="data">Metadata changeset data</param>
        void NotifyMetadataChanged(DMetadataChangeset data);

        /// <summary>
        /// Notifies that some person data has changed
        /// </summary>
        /// <param name="data">Person changeset</param>
        void NotifyPeopleChanged(PersonChangeset data);

        /// <summary>
        /// Notifies that some organisational unit or its property has changed
        /// </summary>
        /// <param name="data">Organisational unit changeset</param>
        void NotifyOrgUnitsChanged(OrganisationUnitChangeset data);

        /// <summary>
        /// Notifies that there is a notification for current database
        /// </summary>
        void NotifyNotification(RedisNotificationData data);

        /// <summary>
        /// Notifies that there is a custom notification for current database
        /// </summary>
        void NotifyCustomNotification(RedisCustomNotificationData data);

        ///<summary>
        /// Send setting change notification
        ///</summary>
        ///<param name="notificationData">Data about setting change</param>
        void NotifySettingsChangeNotification(RedisSettingChangeNotificationData notificationData);

        ///<summary>
        /// Send rule state notification
        ///</summary>
        ///<param name="rule">Rule</param>
        void NotifyRuleAdded(DRule rule);

        /// <summary>
        /// Send rule match notification
        /// </summary>
        /// <param name="data">Data</param>
        void NotifyRuleMatched(RedisRuleData data);

        /// <summary>
        /// Notifies that there is a file archive added to the database
        /// </summary>
        /// <param name="faId">File archive unique id</param>
        /// <param name="faRecord">File archive record</param>
        /// <param name="faName">Path to file archive</param>
        void NotifyFileArchiveAdded(Guid faId, FileArchiveRecord faRecord, string faName);

        /// <summary>
        /// Notifies that there is a file archive with given id deleted from the database
        /// </summary>
        /// <param name="faId">Id of file archive to delete</param>
        void NotifyFileArchiveDeleted(Guid faId);

        /// <summary>
        /// Notifies that given file archive is back and writable
        /// </summary>
        /// <param name="faId">File archive id</param>
        void NotifyFileArchiveIsWritable(Guid faId);

        /// <summary>
        /// Notifies that a message has been sent to the user
        /// </summary>
        /// <param name="data">Message data</param>
        void NotifyMessageSent(RedisMessageSentData data);

        /// <summary>
        /// Notifies that a user is typing in a message chat
        /// </summary>
        /// <param name="data">Message typing data</param>
        void NotifyMessageTyping(RedisMessageTypingData data);

        /// <summary>
        /// Notify that person has changed his state to online
        /// </summary>
        /// <param name="personId">Id of person</param>
        /// <param name="databaseName"></param>
        Task NotifyPersonOnlineAsync(int personId, string databaseName);

        /// <summary>
        /// Notify that person has changed his state to offline
        /// </summary>
        /// <param name="personId">Id of person</param>
        /// <param name="databaseName"></param>
        Task NotifyPersonOfflineAsync(int personId, string databaseName);

        /// <summary>
        /// Get a flat list of people, who are currently online on this database
        /// </summary>
        HashSet<int> GetOnlinePersonList();

        /// <summary>
        /// Subscribe a file archive listener to the database manager
        /// </summary>
        /// <param name="listener">Subscriber</param>
        /// <returns>Subscription, which will dispose subscriber</returns>
        IDisposable Subscribe(IRedisFileArchiveListener listener);

        /// <summary>
        /// Subscribe a changeset callback listener to the database manager
        /// </summary>
        /// <param name="listener">Replication callback listener</param>
        /// <returns>Subscription, which will dispose subscriber</returns>
        IDisposable Subscribe(IRedisCallbackListener listener);

        /// <summary>
        /// Subscribe a messages callback listener to the database manager
        /// </summary>
        /// <param name="listener">Messages callback listener</param>
        /// <returns>Subscription, which will dispose subscriber</returns>
        IDisposable Subscribe(IRedisMessagesListener listener);

        /// <summary>
        /// Subscribe a changesets manager to the database instance.
        /// </summary>
        /// <param name="listener">Changesets manager.</param>
        /// <returns>Subscription, which will dispose subscriber</returns>
        IDisposable Subscribe(IRedisChangesetsListener listener);

        /// <summary>
        /// Subscribe listener for person state changes
        /// </summary>
        /// <param name="listener">Changesets manager.</param>
        /// <returns>Subscription, which will dispose subscriber</returns>
        IDisposable Subscribe(IRedisPersonOnlineStateListener listener);

        /// <summary>
        /// Subscribe listener for rules
        /// </summary>
        /// <param name="listener">Changesets manager.</param>
        /// <returns>Subscription, which will dispose subscriber</returns>
        IDisposable Subscribe(IRedisRulesListener listener);

        /// <summary>
        /// Subscribe listener for server command processed
        /// </summary>
        /// <param name="listener">Changesets manager.</param>
        /// <returns>Subscription, which will dispose subscriber</returns>
        IDisposable Subscribe(IRedisCommandApiResultListener listener);

        /// <summary>
        /// Subscribe listener for server command invoked
        /// </summary>
        /// <param name="listener">Changesets manager.</param>
        /// <returns>Subscription, which will dispose subscriber</returns>
        IDisposable Subscribe(IRedisCommandApiInvokeListener listener);

        /// <summary>
        /// Subscribe listener for server command registration
        /// </summary>
        /// <param name="listener">Changesets manager.</param>
        /// <returns>Subscription, which will dispose subscriber</returns>
        IDisposable Subscribe(IRedisCommandApiHandlerRegistered listener);

        /// <summary>
        /// Subscribe listener for changeset processing
        /// </summary>
        /// <param name="listener">Changestet listener</param>
        /// <returns>Subscription, which will dispose subscriber</returns>
        IDisposable Subscribe(IRedisChangesetProcessingListener listener);
    }
}
