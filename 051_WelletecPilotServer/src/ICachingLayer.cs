/*
 * Declares server contracts with no implementation: a caching layer over the storage reader, admin
 * and user callback pools, the authenticated session object, changeset processing and completion
 * notification, long-running backup and maintenance operations, and a catch-up handler delegate.
 * IChangesetProcessor ties into the journal by taking an IUserActionLogger when it applies a
 * changeset.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Cached access to objects, changesets and inheritable access records, with RawReader exposing
    /// the underlying storage reader.
    /// </summary>
    public interface ICachingLayer
    {
        IServerStorageReader RawReader { get; }
        Task<DObject?> GetObjectAsync(Guid objId);
        Task<IReadOnlyList<DChangeset>> GetChangesetsAsync(long first, long last);
        Task<IReadOnlyList<AccessRecord>> GetInheritableAccessAsync(Guid objId);
        /// <summary>
        /// Synchronous check that returns records through an out parameter; records is nullable, so
        /// callers use it only when the method returns true.
        /// </summary>
        bool TryGetCachedInheritableAccess(Guid objId, out IReadOnlyList<AccessRecord>? records);
        Task AddChangesetToCacheAsync(DChangeset changeset, IReadOnlyCollection<DChange> changes);
        Task<long> InvalidateToLastChangesetAsync();
    }

    public interface IAdminCallbackPool: IAdminNotificationService
    {
        void RegisterCallback(IServerAdminCallback callback);
        /// <summary>
        /// Overload that registers an admin callback for a named database rather than with no
        /// database given.
        /// </summary>
        void RegisterCallback(string databaseName, IServerAdminCallback callback);
        void UnregisterCallback(IServerAdminCallback callback);
    }

    public interface IAdminObject: IServerAdminAsyncApi
    {
        void OpenDatabase(string name);
    }

    public interface ICallbackPool: INotificationServiceRegistry, INotificationService, Core.gRPC.INotificationController
    {
        /// <summary>
        /// Registers a user callback together with its database, login, token, session id and the
        /// caller's session list.
        /// </summary>
        void RegisterCallback(string database, string login, string token, Guid sessionId,
            IServerCallback callback, List<UserSession> userSessions);
        void UnregisterCallback(IServerCallback callback);
    }

    public interface ICallbackWrapperListener
    {
        void NotifyChangeset(PersonChangeset changeset);
    }

    public interface IAuthenticationObject : IAuthenticationApi, IAuthenticationAsyncApi, ICallbackWrapperListener
    {
        DPerson Person { get; }
        string DatabaseName { get; }
        Guid SessionId { get; }
        string Token { get; }
        System.Net.IPEndPoint EndPoint { get; }
        string UserLogin { get; }
        bool IsAdminAuthorized { get; }
        AdminAccess AdminAccess { get; }
        
        /// <summary>
        /// Concurrent dictionary keyed by session Guid, so sessions can be added and read from
        /// several threads.
        /// </summary>
        ConcurrentDictionary<Guid, UserSession> UserSessions { get; }
        Task AcceptBearerAsync(string bearerToken);
    }

    public interface IChangesetProcessor : IDatabaseChangeResultListener, IDisposable
    {
        Task ChangeAsync(DChangesetData changesetData);
        /// <summary>
        /// Unlike the first overload, this one takes the client address and a journal, and returns
        /// the result wrapped in DatabaseAnswer.
        /// </summary>
        Task<DatabaseAnswer<DatabaseChangeResult>> ChangeAsync(DChangesetData changesetData, string address, IUserActionLogger journal);
    }


    public interface IChangesetListener
    {
        void ChangesetCompleted(INChangeset changeset);
    }

    public interface IChangesetCompletedNotifier
    {
        event System.EventHandler<ChangesetCompletedEventArgs> OnChangesetCompleted;
    }

    public interface IBulkCallbackProvider
    {
        INotificationServiceRegistry CallbackPool { get; }
    }

    internal interface IBackupLongRunningProcesses
    {
        bool IsActionInProcess(string name);

        bool IsEmpty { get; }

        /// <summary>
        /// Backup signals completion with a plain Action, while the other operations pass a string
        /// to their completion callbacks.
        /// </summary>
        void DoBackup(string databaseName, string backupFilePath, System.Action completeAction, System.Action<string> failedAction, bool backupMessages, bool backupJournal);

        void DoVerifyFileArchive(string databaseName, System.Action<string> completeAction, System.Action<string> failedAction, System.Action<string> progressAction);

        /// <summary>
        /// Migration and its analysis run asynchronously and report through complete, failed and
        /// progress callbacks.
        /// </summary>
        System.Threading.Tasks.Task DoMigrationAsync(string databaseName, string sourceFa, string destFa, string docVersion, string dateFrom, string dateTo, string fileMask, System.Guid parentObjectId, System.Action<string> completeAction, System.Action<string> failedAction, System.Action<string> progressAction);

        System.Threading.Tasks.Task DoMigrationAnalysisAsync(string databaseName, string sourceFa, string docVersion, string dateFrom, string dateTo, string fileMask, System.Guid parentObjectId, System.Action<string> completeAction, System.Action<string> failedAction, System.Action<string> progressAction);

        void DoCleanup(string databaseName, string destinationFolder, System.Action<string> completeAction, System.Action<string> failedAction, System.Action<string> progressAction);

        string ComposeBackupDestination(string database, string suffix);
    }

    /// <summary>
    /// The range is passed as fromExclusive and toInclusive; by those names, (10, 15) would cover
    /// 11 through 15.
    /// </summary>
    internal delegate Task CatchUpProcessorHandler(long fromExclusive, long toInclusive);
}
