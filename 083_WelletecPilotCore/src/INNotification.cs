/*
 * Notice of a change to one object, with change and source kinds, a type id, timestamps and a
 * changed file name; the initiating person id is nullable.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INNotification : IProvideDto<DNotification>
    {
        Guid Id { get; }
        Guid ObjectId { get; }
        string Title { get; }
        int? InitiatedByPersonId { get; }
        DateTime DateTime { get; }
        int TypeId { get; }
        NotificationChangeKind ChangeKind { get;}
        NotificationSourceKind SourceKind { get; }
        DateTime VersionTime { get; }
        string NameOfChangedFile { get; }
    }
}
