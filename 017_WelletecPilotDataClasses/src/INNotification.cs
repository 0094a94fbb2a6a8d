/*
 * Notification about a change to an object: changeset id, title, optional initiating person, time,
 * type id, change and source kinds, version time, changed file name, message text and notification
 * name.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INNotification : IProvideDto<DNotification>
    {
        Guid Id { get; }

        Guid ObjectId { get; }

        long ChangesetId { get; }

        string Title { get; }

        int? InitiatedByPersonId { get; }

        DateTime DateTime { get; }

        int TypeId { get; }

        NotificationChangeKind ChangeKind { get; }

        NotificationSourceKind SourceKind { get; }

        DateTime VersionTime { get; }

        string NameOfChangedFile { get; }

        string Message { get; }

        string NotificationName { get; }


    }
}
