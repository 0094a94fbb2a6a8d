/*
 * Immutable record of a snapshot deletion that implements ISnapshotContext. It carries the common
 * event fields, the object whose snapshots were removed, and how many were deleted.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    internal class SnapshotContext : ISnapshotContext
    {
        public SnapshotContext(EventKind eventKind, DateTime serverDateTime, string login, string address, Guid objectId, int deletedSnapshotsCount)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            ObjectId = objectId;
            // Stored without checks, so a zero or negative count passes through unchanged.
            DeletedSnapshotsCount = deletedSnapshotsCount;
        }

        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }

        public string Login { get; }

        public Guid ObjectId { get; }
        public int DeletedSnapshotsCount { get; }
    }
}
