/*
 * Protobuf-net snapshot of a UserSession plus a caller-supplied time value and an optional
 * reservation Guid. The constructor copies fields out of a UserSession, and GetUserSession
 * rebuilds a UserSession from the stored fields, so a session can travel as a serialized message
 * and be reconstructed on the reading side.
 */
using System;
using Welletec.Pilot.LicenseCoreShared;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class UserSessionSubData
    {
        [ProtoMember(1)]
        public long Time { get; set; }

        /// <summary>
        /// SessionId and LicenseType have private setters, so only the session-copying constructor
        /// or protobuf-net assigns them.
        /// </summary>
        [ProtoMember(2)]
        public Guid SessionId { get; private set; }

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
        public int LicenseType { get; private set; }

        [ProtoMember(9)]
        public int OrgUnit { get; set; }

        [ProtoMember(10)]
        public string ClientIdentityId { get; set; }

        [ProtoMember(11)]
        public Guid LicenseId { get; set; }

        [ProtoMember(12)]
        public string PersonDisplayName { get; set; }

        /// <summary>
        /// Id бронирования лицензии, сгенерированный плагином. NULL - если плагин не поддерживает бронирование или это не плагин.
        /// </summary>
        [ProtoMember(14)]
        public Guid? ReservationId { get; set; }

        /// <summary>
        /// Copies every field GetUserSession later needs; Time and ReservationId come from the
        /// arguments, not the session. A null session throws NullReferenceException on the first
        /// read.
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

        public UserSessionSubData() { }

        /// <summary>
        /// Expression-bodied property: each read constructs a fresh UserSession, so two reads never
        /// return the same instance.
        /// </summary>
        public UserSession GetUserSession => new UserSession(SessionId, LicenseType, DatabaseId, HostName, Ip, UserName, Position, ClientIdentityId, LicenseId, PersonDisplayName);
    }
}
