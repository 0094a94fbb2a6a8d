/*
 * Protocol Buffers contract for one connected client session: its session id, login, database
 * name, self identity, IP and position path, under fixed field tags 1 to 6.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DActiveClientSession
    {
        [ProtoMember(1)]
        public Guid SessionId { get; set; }

        [ProtoMember(2)]
        public string Login { get; set; }

        [ProtoMember(3)]
        public string DatabaseName { get; set; }

        [ProtoMember(4)]
        public string SelfIdentity { get; set; }

        [ProtoMember(5)]
        public string Ip { get; set; }

        [ProtoMember(6)]
        public string PositionPath { get; set; }
    }
}
