/*
 * Copies a notification record field by field into an immutable object and builds a fresh record
 * from it on demand.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Immutable notification; Dto hands out a new editable copy.
    /// </summary>
    public class NNotification : INNotification
    {
        public NNotification(DNotification source)
        {
            // Every field is copied at construction, so later changes to the source record do not
            // reach this object.
            Id = source.Id;
            ObjectId = source.ObjectId;
            ChangesetId = source.ChangesetId;
            Title = source.Title;
            InitiatedByPersonId = source.InitiatedByPersonId;
            DateTime = source.DateTime;
            TypeId = source.TypeId;
            ChangeKind = source.ChangeKind;
            SourceKind = source.SourceKind;
            VersionTime = source.VersionTime;
            NameOfChangedFile = source.NameOfChangedFile;
            Message = source.Message;
            NotificationName = source.NotificationName;
        }

        public Guid Id { get; }
        public Guid ObjectId { get; }
        public long ChangesetId { get; }
        public string Title { get; }
        public int? InitiatedByPersonId { get; }
        public DateTime DateTime { get; }
        public int TypeId { get; }
        public NotificationChangeKind ChangeKind { get; }
        public NotificationSourceKind SourceKind { get; }
        public DateTime VersionTime { get; }
        public string NameOfChangedFile { get; }
        public string Message { get; }
        public string NotificationName { get; }

        /// <summary>
        /// A new record is built on each read, so a caller that edits it changes neither this
        /// object nor earlier copies; a field added to DNotification has to be added to the
        /// constructor, the properties and this initializer.
        /// </summary>
        public DNotification Dto => new DNotification
        {
            Id = Id,
            ObjectId = ObjectId,
            ChangesetId = ChangesetId,
            Title = Title,
            InitiatedByPersonId = InitiatedByPersonId,
            DateTime = DateTime,
            TypeId = TypeId,
            ChangeKind = ChangeKind,
            SourceKind = SourceKind,
            VersionTime = VersionTime,
            NameOfChangedFile = NameOfChangedFile,
            Message = Message,
            NotificationName = NotificationName
        };
    }
}
