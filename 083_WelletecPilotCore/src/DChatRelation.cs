/*
 * Protobuf-serialized link from a chat, or from one message when MessageId is set, to an object of
 * a given relation type, with a deletion flag.
 */
using System;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public class DChatRelation : INChatRelation, IProvideDto<DChatRelation>
    {
        [ProtoMember(1)]
        public Guid ObjectId { get; set; }

        [ProtoMember(2)]
        public ChatRelationType Type { get; set; }

        [ProtoMember(3)]
        public Guid? MessageId { get; set; }

        [ProtoMember(4)]
        public bool IsDeleted { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DChatRelation IProvideDto<DChatRelation>.Dto { get { return this; } }

        /// <summary>
        /// Carries no ProtoMember attribute, so it is not serialized along with the other members.
        /// </summary>
        public DateTime AttachedTime { get; set; }
    }
}
