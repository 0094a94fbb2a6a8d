using System;
using ProtoBuf;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// One client session holding a licence, as the administrator sees it.
    /// </summary>
    [ProtoContract]
    public class DActiveSession
    {
        [ProtoMember(1)]
        public Guid SessionId { get; set; }

        [ProtoMember(2)]
        public Guid DatabaseId { get; set; }

        [ProtoMember(3)]
        public int LicenseType { get; set; }

        /// <summary>
        /// The display name of the person signed in.
        /// </summary>
        [ProtoMember(4)]
        public string UserName { get; set; }

        [ProtoMember(5)]
        public string HostName { get; set; }

        [ProtoMember(6)]
        public string Ip { get; set; }

        [ProtoMember(7)]
        public string Position { get; set; }

        [ProtoMember(8)]
        public string ClientIdentityId { get; set; }

        /// <summary>
        /// The licence file the session's seat comes from.
        /// </summary>
        [ProtoMember(9)]
        public Guid LicenseId { get; set; }

        /// <summary>
        /// Set when the seat comes from a reservation.
        /// </summary>
        [ProtoMember(10)]
        public Guid? ReservationId { get; set; }
    }
}
