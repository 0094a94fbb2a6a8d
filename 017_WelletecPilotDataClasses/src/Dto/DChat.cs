using System;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Chat header. Member numbers are the protobuf wire tags; keep them.
    /// </summary>
    [ProtoContract]
    public class DChat : INChat, IProvideDto<DChat>, IClonableTo<DChat>
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public int CreatorId { get; set; }

        [ProtoMember(4)]
        public ChatKind Type { get; set; }

        /// <summary>
        /// Null while the chat has no messages.
        /// </summary>
        [ProtoMember(5)]
        public Guid? LastMessageId { get; set; }

        [ProtoMember(6)]
        public DateTime CreationDateUtc { get; set; }

        [ProtoMember(7)]
        public string Description { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DChat IProvideDto<DChat>.Dto => this;

        public DChat Clone()
        {
            return new DChat
            {
                Id = Id,
                Name = Name,
                CreatorId = CreatorId,
                Type = Type,
                LastMessageId = LastMessageId,
                CreationDateUtc = CreationDateUtc,
                Description = Description
            };
        }
    }
}
