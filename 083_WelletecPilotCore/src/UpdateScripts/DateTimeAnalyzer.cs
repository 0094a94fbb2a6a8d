using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    /// <summary>
    /// Gives the dates of stored data the kind they are kept in: UTC. A deserialized date comes back
    /// with an unspecified kind; it is marked UTC without shifting its value. A local date is
    /// converted to UTC.
    /// </summary>
    public static class DateTimeAnalyzer
    {
        /// <summary>
        /// The message's server and local dates, and those of its related messages.
        /// </summary>
        public static void SpecifyDateTimeKind(DMessage message)
        {
            if (message == null)
                return;

            if (message.ServerDate.HasValue)
                message.ServerDate = ToUtc(message.ServerDate.Value);
            message.LocalDate = ToUtc(message.LocalDate);

            if (message.RelatedMessages == null)
                return;
            foreach (var related in message.RelatedMessages)
                SpecifyDateTimeKind(related);
        }

        /// <summary>
        /// The object's creation, modification and state dates, the dates of its file snapshots and
        /// files, and its date attributes.
        /// </summary>
        public static void SpecifyDateTimeKind(this DObject obj)
        {
            if (obj == null)
                return;

            obj.Created = ToUtc(obj.Created);
            obj.ModifiedDate = ToUtc(obj.ModifiedDate);
            if (obj.StateInfo != null)
                obj.StateInfo.Date = ToUtc(obj.StateInfo.Date);

            SpecifyDateTimeKind(obj.ActualFileSnapshot);
            foreach (var snapshot in obj.PreviousFileSnapshots)
                SpecifyDateTimeKind(snapshot);
            SpecifyDateTimeKind(obj.Files);

            foreach (var value in obj.Attributes.Values)
            {
                if (value?.DateValue != null)
                    value.DateValue = ToUtc(value.DateValue.Value);
            }
        }

        /// <summary>
        /// The record's access expiry date. AccessRecord is a struct, so the changed copy is returned.
        /// </summary>
        public static AccessRecord SpecifyDateTimeKind(AccessRecord record)
        {
            var access = record.Access;
            access.ValidThrough = ToUtc(access.ValidThrough);
            record.Access = access;
            return record;
        }

        /// <summary>
        /// The counter's next reset time.
        /// </summary>
        public static void SpecifyDateTimeKind(DCounter counter)
        {
            if (counter == null)
                return;

            counter.NextResetTime = ToUtc(counter.NextResetTime);
        }

        /// <summary>
        /// The changeset's creation date and the dates of the old and new objects of its changes.
        /// </summary>
        public static void SpecifyDateTimeKind(this DChangesetData changesetData)
        {
            if (changesetData == null)
                return;

            changesetData.Created = ToUtc(changesetData.Created);
            foreach (var change in changesetData.Changes)
            {
                SpecifyDateTimeKind(change.Old);
                SpecifyDateTimeKind(change.New);
            }
        }

        /// <summary>
        /// The date and version time of each notification of the changeset.
        /// </summary>
        public static void SpecifyDateTimeKind(DNotificationChangeset changeset)
        {
            if (changeset?.Changed == null)
                return;

            foreach (var notification in changeset.Changed)
            {
                notification.DateTime = ToUtc(notification.DateTime);
                notification.VersionTime = ToUtc(notification.VersionTime);
            }
        }

        /// <summary>
        /// The notification's date and version time.
        /// </summary>
        public static void SpecifyDateTimeKind(this DNotification notification)
        {
            if (notification == null)
                return;

            notification.DateTime = ToUtc(notification.DateTime);
            notification.VersionTime = ToUtc(notification.VersionTime);
        }

        private static void SpecifyDateTimeKind(DFilesSnapshot snapshot)
        {
            if (snapshot == null)
                return;

            snapshot.Created = ToUtc(snapshot.Created);
            SpecifyDateTimeKind(snapshot.Files);
        }

        private static void SpecifyDateTimeKind(List<DFile> files)
        {
            if (files == null)
                return;

            foreach (var file in files)
            {
                var body = file?.Body;
                if (body == null)
                    continue;
                body.Created = ToUtc(body.Created);
                body.Modified = ToUtc(body.Modified);
                body.Accessed = ToUtc(body.Accessed);
            }
        }

        private static DateTime ToUtc(DateTime value)
        {
            switch (value.Kind)
            {
                case DateTimeKind.Utc:
                    return value;
                case DateTimeKind.Local:
                    return value.ToUniversalTime();
                default:
                    return DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }
    }
}
