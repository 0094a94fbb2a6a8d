/*
 * Request for reservation counts by product under one LicenseId. The response lists
 * DAdminReservationCount items, each pairing a ProductId with a Count.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DProductReservationsRequest
    {
        /// <summary>
        /// Declared first but tagged 2. Protobuf-net matches fields by tag number, not by
        /// declaration order, so swapping the tags would break the wire layout.
        /// </summary>
        [ProtoMember(2)]
        public Guid LicenseId { get; set; }

        [ProtoMember(1)]
        public List<int> ProductIds { get; set; } = new List<int>();
    }

    [ProtoContract]
    public sealed class DAdminReservationCount
    {
        [ProtoMember(1)]
        public int ProductId { get; set; }

        [ProtoMember(2)]
        public int Count { get; set; }
    }

    [ProtoContract]
    public sealed class DProductReservationsResponse
    {
        [ProtoMember(1)]
        public List<DAdminReservationCount> Reservations { get; set; } = new List<DAdminReservationCount>();
    }
}
