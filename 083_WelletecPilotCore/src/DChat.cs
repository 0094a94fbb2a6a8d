/*
 * Protobuf-serialized chat record that also serves as its own DTO. The ProtoMember numbers are the
 * wire keys, so changing or reusing one breaks reading data written earlier.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DChat : INChat, IProvideDto<DChat>
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public int CreatorId { get; set; }

        [ProtoMember(4)]
        public ChatKind Type { get; set; }

        [ProtoMember(5)]
        public Guid? LastMessageId { get; set; }

        [ProtoMember(6)]
        public DateTime CreationDateUtc { get; set; }

        [ProtoMember(7)]
        public string Description { get; set; }

        /// <summary>
        /// Returns the same instance, not a copy; use Clone for an independent object.
        /// </summary>
        DChat IProvideDto<DChat>.Dto
        {
            get { return this; }
        }

        /// <summary>
        /// Every member is a value type, a nullable value type or an immutable string, so this
        /// member-by-member copy shares nothing mutable with the source; a new property must be
        /// added here too.
        /// </summary>
        public DChat Clone()
        {
            return new DChat
            {
                Id = Id,
                CreatorId = CreatorId,
                Name = Name,
                Description = Description,
                Type = Type,
                LastMessageId = LastMessageId,
                CreationDateUtc = CreationDateUtc
            };
        }
    }
}
