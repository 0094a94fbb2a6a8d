/*
 * Protobuf-serializable message giving the consumed count for one license, with the license type
 * sent as a plain int.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector
{
    [ProtoContract]
    public class LicenseConsumptionChangedNotification
    {
        [ProtoMember(1)]
        public Guid LicenseId { get; set; }

        [ProtoMember(2)]
        public int LicenseType { get; set; }

        [ProtoMember(3)]
        public int ConsumedCount { get; set; }
    }
}
