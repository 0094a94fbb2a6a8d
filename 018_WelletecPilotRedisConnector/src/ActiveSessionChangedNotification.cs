/*
 * Protobuf-serializable message reporting that a session opened or closed (IsOpened), with its
 * login, database, identity, IP and position path. ProtoMember numbers are wire tags; changing
 * them breaks existing payloads.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector
{
    [ProtoContract]
    public class ActiveSessionChangedNotification
    {
        [ProtoMember(1)]
        public Guid SessionId { get; set; }

        [ProtoMember(2)]
        public bool IsOpened { get; set; }

        [ProtoMember(3)]
        public string Login { get; set; }

        [ProtoMember(4)]
        public string DatabaseName { get; set; }

        [ProtoMember(5)]
        public string SelfIdentity { get; set; }

        [ProtoMember(6)]
        public string Ip { get; set; }

        [ProtoMember(7)]
        public string PositionPath { get; set; }
    }
}
