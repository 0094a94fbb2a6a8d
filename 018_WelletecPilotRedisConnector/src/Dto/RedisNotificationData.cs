/*
 * Protobuf-net message that addresses a DNotificationChangeset to one person by integer id; the
 * parameterless constructor serves deserialization, the other serves senders.
 */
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

        public RedisNotificationData() { }

        public RedisNotificationData(int personId, DNotificationChangeset changeset)
        {
            PersonId = personId;
            Changeset = changeset;
        }
    }
}
