/*
 * Declares a manager contract that publishes database-level events through Notify methods and lets
 * matching listener interfaces register through Subscribe overloads. The events cover changesets,
 * metadata, people, organisation units, rules, file archives, messages and command API traffic. It
 * also keeps a command registry that maps command names to handler ids, and reports online person
 * ids. Connection state, endpoints and node id come from IRedisManagerBase.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisDatabaseManager : IRedisManagerBase
    {
        TimeSpan ExpirationTimeout { get; }

        /// <summary>
        /// Lookup side of the command registry: the result tells whether the name is known, and the
        /// out parameter carries the handler id tied to it.
        /// </summary>
        bool IsCommandSupported(string commandName, out Guid handlerId);

        void SetSupportedCommand(string commandName, Guid handlerId);

        /// <summary>
        /// Refresh and remove take both the name and the handler id, so each call targets one
        /// name-handler pairing and reports its outcome as a bool.
        /// </summary>
        bool RefreshSupportedCommand(string commandName, Guid handlerId);

        bool RemoveSupportedCommand(string commandName, Guid handlerId);

        void NotifyCommandHandlerRegistered(string commandName);

        void NotifyServerCommandResult(Guid requestId, byte[] data, ServerCommandResult result);

        void NotifyServerCommandInvoked(string commandName, Guid requestId, byte[] data);

        void NotifyChangesetProcessed(DChangeset data);

        void NotifyChangesetProcessingCompleted(DChangesetData data);

        void NotifyMetadataChanged(DMetadataChangeset data);

        void NotifyPeopleChanged(PersonChangeset data);

        void NotifyOrgUnitsChanged(OrganisationUnitChangeset data);

        void NotifyNotification(RedisNotificationData data);

        void NotifyCustomNotification(RedisCustomNotificationData data);

        void NotifySettingsChangeNotification(RedisSettingChangeNotificationData notificationData);

        void NotifyRuleAdded(DRule rule);

        void NotifyRuleMatched(RedisRuleData data);

        void NotifyFileArchiveAdded(Guid faId, FileArchiveRecord faRecord, string faName);

        void NotifyFileArchiveDeleted(Guid faId);

        void NotifyFileArchiveIsWritable(Guid faId);

        void NotifyMessageSent(RedisMessageSentData data);

        void NotifyMessageTyping(RedisMessageTypingData data);

        /// <summary>
        /// Online and offline changes are asynchronous and carry a database name, while
        /// GetOnlinePersonList returns bare person ids.
        /// </summary>
        Task NotifyPersonOnlineAsync(int personId, string databaseName);

        Task NotifyPersonOfflineAsync(int personId, string databaseName);

        HashSet<int> GetOnlinePersonList();

        /// <summary>
        /// Each overload returns an IDisposable that the caller holds for that registration.
        /// </summary>
        IDisposable Subscribe(IRedisFileArchiveListener listener);
        
        IDisposable Subscribe(IRedisCallbackListener listener);

        IDisposable Subscribe(IRedisMessagesListener listener);

        IDisposable Subscribe(IRedisChangesetsListener listener);

        IDisposable Subscribe(IRedisPersonOnlineStateListener listener);

        IDisposable Subscribe(IRedisRulesListener listener);

        IDisposable Subscribe(IRedisCommandApiResultListener listener);

        IDisposable Subscribe(IRedisCommandApiInvokeListener listener);

        IDisposable Subscribe(IRedisCommandApiHandlerRegistered listener);

        IDisposable Subscribe(IRedisChangesetProcessingListener listener);
    }
}
