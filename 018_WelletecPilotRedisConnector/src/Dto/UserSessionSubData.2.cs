/*
 * Flattens a UserSession, a long time value and an optional reservation id into a protobuf-net
 * contract. GetUserSession rebuilds a UserSession from those fields. The constructor copies the
 * session's fields one by one, and GetUserSession hands them back in UserSession's constructor
 * order. A round trip therefore reproduces the values that both sides carry.
 */
using ProtoBuf;
using System;
using Welletec.Pilot.LicenseCoreShared;


namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class UserSessionSubData
    {
        [ProtoMember(1)]
        public long Time { get; set; }

        /// <summary>
        /// SessionId and LicenseType have no setters, so they receive values only in the session
        /// constructor.
        /// </summary>
        [ProtoMember(2)]
        public Guid SessionId { get; }

        [ProtoMember(3)]
        public Guid DatabaseId { get; set; }

        [ProtoMember(4)]
        public string UserName { get; set; }

        [ProtoMember(5)]
        public string HostName { get; set; }

        [ProtoMember(6)]
        public string Ip { get; set; }

        [ProtoMember(7)]
        public string Position { get; set; }

        [ProtoMember(8)]
        public int LicenseType { get; }

        [ProtoMember(9)]
        public int OrgUnit { get; set; }

        [ProtoMember(10)]
        public string ClientIdentityId { get; set; }

        [ProtoMember(11)]
        public Guid LicenseId { get; set; }

        [ProtoMember(12)]
        public string PersonDisplayName { get; set; }

        /// <summary>
        /// Wire tag 14 is part of the serialized format, so it must stay fixed and must not be
        /// reused by another member.
        /// </summary>
        [ProtoMember(14)]
        public Guid? ReservationId { get; set; }

        /// <summary>
        /// Reads each field straight from session, so a null session throws NullReferenceException
        /// at the first access. OrgUnit is not copied and keeps its default of 0.
        /// </summary>
        public UserSessionSubData(long time, UserSession session, Guid? reservationId)
        {
            Time = time;
            SessionId = session.SessionId;
            DatabaseId = session.DatabaseId;
            UserName = session.UserName;
            HostName = session.HostName;
            Ip = session.Ip;
            Position = session.Position;
            LicenseType = session.LicenseType;
            ClientIdentityId = session.ClientIdentityId;
            LicenseId = session.LicenseId;
            PersonDisplayName = session.PersonDisplayName;
            ReservationId = reservationId;
        }

        public UserSessionSubData()
        {
        }

        /// <summary>
        /// Creates a new UserSession on every read, so changes to a returned object do not flow
        /// back into this instance.
        /// </summary>
        public UserSession GetUserSession
        {
            get
            {
                // Argument order is session id, license type, database id, host, ip, user,
                // position, client identity, license id, display name. Time, OrgUnit and
                // ReservationId are not passed.
                return new UserSession(SessionId, LicenseType, DatabaseId, HostName, Ip, UserName, Position, ClientIdentityId, LicenseId, PersonDisplayName);
            }
        }
    }
}
