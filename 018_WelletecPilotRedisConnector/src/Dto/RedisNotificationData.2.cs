/*
 * Protobuf-net contract that addresses one DNotificationChangeset to a single person id.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class RedisNotificationData
    {
        [ProtoMember(1)]
        public int PersonId { get; set; }

        [ProtoMember(2)]
        public DNotificationChangeset Changeset { get; set; }

        /// <summary>
        /// Needed by protobuf-net to create the object before filling PersonId and Changeset.
        /// </summary>
        public RedisNotificationData()
        {
        }

        public RedisNotificationData(int personId, DNotificationChangeset changeset)
        {
            PersonId = personId;
            Changeset = changeset;
        }
    }
}
