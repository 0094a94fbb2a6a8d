/*
 * Event surface for server metrics: connection count, user and administrator authentication,
 * session closing, changesets, license consumption, consume errors and release, database state,
 * and search index progress. The six older index events are marked Obsolete and point to
 * SearchIndexChanged, whose SearchIndexEventArgs reports object and message indexing together. The
 * obsolete events reuse shared payload types: ChangesetQueuedEventArgs for the queued events and
 * ChangesetIndexedEventArgs for the finished ones.
 */
using System;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IMetricsEvents
    {
        event EventHandler<ConnectionCountChangedEventArgs> ConnectionCountChanged;
        event EventHandler<AuthEventArgs> OnUserAuth;
        event EventHandler<AuthEventArgs> OnAdministratorAuth;
        event EventHandler<SessionEventArgs> OnSessionClosed;
        event EventHandler<ChangesetEventArgs> OnChangeset;
        event EventHandler<LicenseEventArgs> LicenseConsumed;
        event EventHandler<LicenseConsumeErrorEventArgs> LicenseConsumeError;
        event EventHandler<LicenseEventArgs> LicenseReleased;
        event EventHandler<DatabaseStateChangedEventArgs> DatabaseStateChanged;

        /// <summary>
        /// Single source of index progress, replacing the six obsolete events declared below it.
        /// </summary>
        event EventHandler<SearchIndexEventArgs> SearchIndexChanged;

        [Obsolete("Use the SearchIndexChanged event instead")]
        event EventHandler<ChangesetQueuedEventArgs> ChangesetsQueuedForIndex;

        [Obsolete("Use the SearchIndexChanged event instead")]
        event EventHandler<ChangesetIndexedEventArgs> ChangesetsIndexed;

        [Obsolete("Use the SearchIndexChanged event instead")]
        event EventHandler<ChangesetQueuedEventArgs> FullReindexQueued;
        [Obsolete("Use the SearchIndexChanged event instead")]
        event EventHandler<ChangesetIndexedEventArgs> FullReindexFinished;

        [Obsolete("Use the SearchIndexChanged event instead")]
        event EventHandler<MessagesQueuedForIndexEventArgs> MessagesQueuedForIndex;
        [Obsolete("Use the SearchIndexChanged event instead")]
        event EventHandler<MessagesIndexedEventArgs> MessagesIndexed;
    }
}
