/*
 * Immutable record of search indexing progress for objects and messages, delivered through
 * IMetricsEvents.SearchIndexChanged. It pairs the latest and latest-indexed values for changesets
 * and for message dates, and adds a full-reindex flag for each side. Every property is getter-only
 * and is set once in the constructor.
 */
using System;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public class SearchIndexEventArgs : EventArgs
    {
        /// <summary>
        /// The six arguments map one-to-one, in order, to the six read-only properties.
        /// </summary>
        public SearchIndexEventArgs(bool isFullObjectsReindexingInProgress, bool isFullMessagesReindexingInProgress, long lastChangesetId, long lastIndexedChangesetId, long lastMessageDateUtc, long lastIndexedMessageDateUtc)
        {
            IsFullObjectsReindexingInProgress = isFullObjectsReindexingInProgress;
            IsFullMessagesReindexingInProgress = isFullMessagesReindexingInProgress;
            LastChangesetId = lastChangesetId;
            LastIndexedChangesetId = lastIndexedChangesetId;
            LastMessageDateUtc = lastMessageDateUtc;
            LastIndexedMessageDateUtc = lastIndexedMessageDateUtc;
        }


        public bool IsFullObjectsReindexingInProgress { get; }

        public bool IsFullMessagesReindexingInProgress { get; }

        public long LastChangesetId { get; }

        public long LastIndexedChangesetId { get; }

        public long LastMessageDateUtc { get; }

        public long LastIndexedMessageDateUtc { get; }
    }
}
