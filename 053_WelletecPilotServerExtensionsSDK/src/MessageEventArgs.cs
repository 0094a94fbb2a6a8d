/*
 * Defines event-argument classes for server notifications, where every value is passed to a
 * constructor and exposed through get-only properties that cannot be reassigned afterwards.
 * Session-related arguments form a chain: SessionEventArgs holds the session Guid and
 * UserSessionEventArgs adds the login. AuthEventArgs and LicenseEventArgs build on that chain, and
 * LicenseConsumeErrorEventArgs adds an exception to the license data.
 * DatabaseStateChangedEventArgs is the only class that transforms its input, converting the
 * server-side DataClasses.DatabaseState into the SDK's own DatabaseState enum. Queue,
 * connection-count and changeset arguments stand alone and derive directly from EventArgs.
 */
using System;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public class MessagesIndexQueueEventArgs : EventArgs
    {
        /// <summary>
        /// Takes the message count first and the queued-task count second, whereas
        /// ChangesetIndexQueueEventArgs takes its queued-task count first, so swapped int arguments
        /// would still compile.
        /// </summary>
        public MessagesIndexQueueEventArgs(int messagesCount, int queuedTasksCount)
        {
            MessagesCount = messagesCount;
            QueuedTasksCount = queuedTasksCount;
        }

        public int QueuedTasksCount { get; }

        public int MessagesCount { get; }
    }

    public class ChangesetIndexQueueEventArgs : EventArgs
    {
        public int QueuedTasksCount { get; }

        public int ChangedChangesCount { get; }

        public ChangesetIndexQueueEventArgs(int queuedTasksCount, int changedChangesCount)
        {
            QueuedTasksCount = queuedTasksCount;
            ChangedChangesCount = changedChangesCount;
        }
    }

    public class DatabaseStateChangedEventArgs : EventArgs
    {
        public DatabaseStateChangedEventArgs(string databaseName, DataClasses.DatabaseState databaseState, string reason)
        {
            DatabaseName = databaseName;
            // Converted once here, so consumers only ever see the SDK enum; for example,
            // DataClasses.DatabaseState.Broken is stored as DatabaseState.Broken.
            DatabaseState = SetState(databaseState);
            Reason = reason;
        }

        /// <summary>
        /// Translates the server-side state into the SDK enum member of the same name. Any value not
        /// listed becomes Unknown instead of throwing.
        /// </summary>
        private DatabaseState SetState(DataClasses.DatabaseState databaseState)
        {
            switch (databaseState)
            {
                case DataClasses.DatabaseState.Launched: return DatabaseState.Launched;
                case DataClasses.DatabaseState.Stopped: return DatabaseState.Stopped;
                case DataClasses.DatabaseState.Broken: return DatabaseState.Broken;
                case DataClasses.DatabaseState.Updating: return DatabaseState.Updating;
                case DataClasses.DatabaseState.Initializing: return DatabaseState.Initializing;
                case DataClasses.DatabaseState.Indexing: return DatabaseState.Indexing;
                default: return DatabaseState.Unknown;
            }
        }

        public string DatabaseName { get; }

        public DatabaseState DatabaseState { get; }

        public string Reason { get; }
    }

    public class ConnectionCountChangedEventArgs : EventArgs
    {
        public ConnectionCountChangedEventArgs(int connectionCount)
        {
            this.ConnectionCount = connectionCount;
        }

        public int ConnectionCount { get; }
    }

    public class LicenseConsumeErrorEventArgs : LicenseEventArgs
    {
        public Exception Exception { get; }

        /// <summary>
        /// Forwards the login, session, license type and consumed count unchanged to
        /// LicenseEventArgs and keeps only the exception here, without a null check.
        /// </summary>
        public LicenseConsumeErrorEventArgs(string login, Guid sessionId, int licenseType, int consumedCount, Exception exception) : base(
            login, sessionId, licenseType, consumedCount)
        {
            Exception = exception;
        }
    }

    public class LicenseEventArgs : UserSessionEventArgs
    {
        public int LicenseType { get; }

        public int ConsumedCount { get; }

        public LicenseEventArgs(string login, Guid sessionId, int licenseType, int consumedCount) : base(login, sessionId)
        {
            LicenseType = licenseType;
            ConsumedCount = consumedCount;
        }
    }

    public class AuthEventArgs : UserSessionEventArgs
    {
        public bool IsSuccess { get; }

        public Exception Exception { get; }

        /// <summary>
        /// isSuccess sits between login and sessionId in the parameter list, while base receives
        /// only login and sessionId.
        /// </summary>
        public AuthEventArgs(string login, bool isSuccess, Guid sessionId, Exception exception) : base(login, sessionId)
        {
            IsSuccess = isSuccess;
            Exception = exception;
        }
    }

    public class UserSessionEventArgs : SessionEventArgs
    {
        public string Login { get; }

        public UserSessionEventArgs(string login, Guid sessionId) : base(sessionId)
        {
            Login = login;
        }
    }

    /// <summary>
    /// Root of the session chain, since every derived session constructor eventually passes its
    /// session Guid here.
    /// </summary>
    public class SessionEventArgs : EventArgs
    {
        public Guid SessionId { get; }

        public SessionEventArgs(Guid sessionId)
        {
            SessionId = sessionId;
        }
    }

    public class ChangesetEventArgs : EventArgs
    {
        public Guid ChangesetIdentity { get; }

        public ChangesetStatus Status { get; }

        public Exception Error { get; }

        /// <summary>
        /// All three values are stored as given without validation, so Error holds whatever the
        /// caller supplies, including null.
        /// </summary>
        public ChangesetEventArgs(Guid changesetIdentity, ChangesetStatus status, Exception error)
        {
            ChangesetIdentity = changesetIdentity;
            Status = status;
            Error = error;
        }
    }
}
