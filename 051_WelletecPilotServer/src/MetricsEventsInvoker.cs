/*
 * Relays server metrics to subscribers. Server code calls a Raise method, which builds the
 * matching event-args object from its parameters and raises the corresponding event with this
 * instance as sender. When no handler is attached, the call does nothing. Handlers run
 * synchronously on the calling thread, so an exception from a handler reaches the caller and stops
 * any handlers after it.
 */
using Welletec.Pilot.ServerExtensions.SDK;
using System;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// One object implements both interfaces, so the instance that receives Raise calls is the same
    /// one whose events are subscribed to.
    /// </summary>
    internal class MetricsEventsInvoker : IMetricsEventsInvoker, IMetricsEvents
    {
        /// <summary>
        /// Each event is a field-like event, so subscribing and unsubscribing are handled by the
        /// compiler-generated accessors.
        /// </summary>
        public event EventHandler<ConnectionCountChangedEventArgs> ConnectionCountChanged;
        public event EventHandler<AuthEventArgs> OnUserAuth;
        public event EventHandler<AuthEventArgs> OnAdministratorAuth;
        public event EventHandler<SessionEventArgs> OnSessionClosed;
        public event EventHandler<ChangesetEventArgs> OnChangeset;
        public event EventHandler<LicenseEventArgs> LicenseConsumed;
        public event EventHandler<LicenseConsumeErrorEventArgs> LicenseConsumeError;
        public event EventHandler<LicenseEventArgs> LicenseReleased;
        public event EventHandler<DatabaseStateChangedEventArgs> DatabaseStateChanged;
        public event EventHandler<SearchIndexEventArgs> SearchIndexChanged;
        public event EventHandler<ChangesetQueuedEventArgs> ChangesetsQueuedForIndex;
        public event EventHandler<ChangesetIndexedEventArgs> ChangesetsIndexed;
        public event EventHandler<ChangesetQueuedEventArgs> FullReindexQueued;
        public event EventHandler<ChangesetIndexedEventArgs> FullReindexFinished;
        public event EventHandler<MessagesQueuedForIndexEventArgs> MessagesQueuedForIndex;
        public event EventHandler<MessagesIndexedEventArgs> MessagesIndexed;

        public void RaiseConnectionCountChanged(int count)
        {
            // The null-conditional Invoke reads the delegate once. An unsubscribe racing with this
            // call therefore cannot cause a null reference here.
            ConnectionCountChanged?.Invoke(this, new ConnectionCountChangedEventArgs(count));
        }

        public void RaiseOnUserAuth(string login, bool isSuccess, Guid sessionId, Exception exception)
        {
            // User and administrator sign-ins share AuthEventArgs and are told apart only by which
            // event is raised.
            OnUserAuth?.Invoke(this, new AuthEventArgs(login, isSuccess, sessionId, exception));
        }

        public void RaiseOnAdministratorAuth(string login, bool isSuccess, Guid sessionId, Exception exception)
        {
            OnAdministratorAuth?.Invoke(this, new AuthEventArgs(login, isSuccess, sessionId, exception));
        }

        public void RaiseSessionClosed(Guid sessionId)
        {
            OnSessionClosed?.Invoke(this, new SessionEventArgs(sessionId));
        }

        public void RaiseOnChangeset(Guid changesetIdentity, ChangesetStatus status, Exception error)
        {
            // The error is passed through as given and may be null for a status without failure.
            OnChangeset?.Invoke(this, new ChangesetEventArgs(changesetIdentity, status, error));
        }

        public void RaiseLicenseConsumed(string login, Guid sessionId, int licenseCode, int consumedCount)
        {
            // Consumption and release share LicenseEventArgs and are distinguished only by the
            // event. The error variant adds the exception.
            LicenseConsumed?.Invoke(this, new LicenseEventArgs(login, sessionId, licenseCode, consumedCount));
        }

        public void RaiseLicenseReleased(string login, Guid sessionId, int licenseCode, int consumedCount)
        {
            LicenseReleased?.Invoke(this, new LicenseEventArgs(login, sessionId, licenseCode, consumedCount));
        }

        public void RaiseLicenseConsumeError(string login, Guid sessionId, int licenseCode, int consumedCount, Exception exception)
        {
            LicenseConsumeError?.Invoke(this, new LicenseConsumeErrorEventArgs(login, sessionId, licenseCode, consumedCount, exception));
        }

        public void RaiseDatabaseStateChanged(string databaseName, DataClasses.DatabaseState newState, string reason)
        {
            // The state type is qualified through DataClasses and passed unchanged together with
            // the reason text.
            DatabaseStateChanged?.Invoke(this, new DatabaseStateChangedEventArgs(databaseName, newState, reason));
        }

        public void RaiseSearchIndexChanged(bool isFullObjectsReindexingInProgress, bool isFullMessagesReindexingInProgress,
            long lastChangesetId, long lastIndexedChangesetId, long lastMessageDateUtc, long lastIndexedMessageDateUtc)
        {
            // The six values are forwarded positionally into SearchIndexEventArgs, so their order
            // must match its constructor.
            SearchIndexChanged?.Invoke(this, new SearchIndexEventArgs(isFullObjectsReindexingInProgress, isFullMessagesReindexingInProgress, lastChangesetId, lastIndexedChangesetId, lastMessageDateUtc, lastIndexedMessageDateUtc));
        }
    }
}
