/*
 * Bundles changed notifications with a changeset id for protobuf-net.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DNotificationChangeset
    {
        [ProtoMember(1)]
        public IEnumerable<DNotification> Changed { get; set; }

        [ProtoMember(2)]
        public long ChangesetId { get; set; }

        public DNotificationChangeset()
        {
        }

        /// <summary>
        /// Stores the given sequence reference as is, without copying, so a lazily evaluated or
        /// later-changed source is what gets read.
        /// </summary>
        public DNotificationChangeset(IEnumerable<DNotification> notifications, long changesetId)
        {
            Changed = notifications;
            ChangesetId = changesetId;
        }
    }
}
