/*
 * Protobuf-serialized record of one person's membership flags in one chat, identified by ChatId
 * and PersonId, which also serves as its own DTO.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DChatMember : INChatMember, IProvideDto<DChatMember>
    {
        [ProtoMember(1)]
        public Guid ChatId { get; set; }

        [ProtoMember(2)]
        public int PersonId { get; set; }

        [ProtoMember(3)]
        public bool IsAdmin { get; set; }

        [ProtoMember(4)]
        public bool IsDeleted { get; set; }

        [ProtoMember(5)]
        public bool IsNotifiable { get; set; }

        [ProtoMember(6)]
        public DateTime DateUpdatedUtc { get; set; }

        /// <summary>
        /// A viewer may read the chat but not write to it.
        /// </summary>
        [ProtoMember(7)]
        public bool IsViewerOnly { get; set; }

        /// <summary>
        /// Returns the same instance; callers that must not share state should use Clone.
        /// </summary>
        DChatMember IProvideDto<DChatMember>.Dto
        {
            get { return this; }
        }

        /// <summary>
        /// All seven members are value types, so the copy is fully independent of the source; any
        /// property added to the class must also be copied here or clones will silently lose it.
        /// </summary>
        public DChatMember Clone()
        {
            return new DChatMember
            {
                ChatId = ChatId,
                PersonId = PersonId,
                IsAdmin = IsAdmin,
                IsDeleted = IsDeleted,
                IsNotifiable = IsNotifiable,
                DateUpdatedUtc = DateUpdatedUtc,
                IsViewerOnly = IsViewerOnly
            };
        }
    }
}
