/*
 * Carries a chat message for protobuf serialization and gives it value equality. Equals compares
 * every field except Sequence. It checks the Data bytes one by one and compares RelatedMessages
 * element by element in order, which recurses into each nested message's Equals. GetHashCode folds
 * the same fields so equal messages hash alike. The class serves as its own DTO and exposes its
 * related messages through INMessage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DMessage : INMessage, IProvideDto<DMessage>
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }
        [ProtoMember(2)]
        public byte[] Data { get; set; }
        [ProtoMember(3)]
        public int CreatorId { get; set; }
        [ProtoMember(4)]
        public DateTime? ServerDate { get; set; }
        [ProtoMember(5)]
        public DateTime LocalDate { get; set; }
        [ProtoMember(6)]
        public Guid ChatId { get; set; }
        [ProtoMember(7)]
        public Guid? RelatedMessageId { get; set; }
        [ProtoMember(8)]
        public MessageType Type { get; set; }
        [ProtoMember(9)]
        public List<DMessage> RelatedMessages { get; set; }
        /// <summary>
        /// Order number the server gives a message of an indexing type when it stores it; the
        /// search index is brought up to it. Null for other messages and before storing.
        /// </summary>
        [ProtoMember(10)]
        public long? Sequence { get; set; }

        public DMessage()
        {
            // Starts with an empty list so a new message holds no null here, though the equality
            // and hash code still handle null.
            RelatedMessages = new List<DMessage>();
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DMessage IProvideDto<DMessage>.Dto => this;

        /// <summary>
        /// The list of DMessage is exposed as IEnumerable of INMessage through interface
        /// covariance, with no copy.
        /// </summary>
        IEnumerable<INMessage> INMessage.RelatedMessages => RelatedMessages;

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact runtime type check, so a subclass instance never equals a DMessage.
            if (obj.GetType() != GetType())
                return false;

            return Equals((DMessage)obj);
        }

        public override int GetHashCode()
        {
            var hashCode = Id.GetHashCode();
            // Folds each byte as h*31 xor b. For bytes {1, 2} this gives 1, then 31 xor 2 = 29.
            hashCode = (hashCode * 397) ^ (Data != null ? Data.Aggregate(0, (h, b) => (h * 31) ^ b) : 0);
            hashCode = (hashCode * 397) ^ CreatorId;
            hashCode = (hashCode * 397) ^ ServerDate.GetHashCode();
            hashCode = (hashCode * 397) ^ LocalDate.GetHashCode();
            hashCode = (hashCode * 397) ^ ChatId.GetHashCode();
            hashCode = (hashCode * 397) ^ RelatedMessageId.GetHashCode();
            hashCode = (hashCode * 397) ^ Type.GetHashCode();
            // Order-sensitive fold over nested hashes, matching the ordered SequenceEqual in
            // Equals, with a null element counted as 0.
            hashCode = (hashCode * 397) ^ (RelatedMessages != null ? RelatedMessages.Aggregate(0, (h, m) => (h * 397) ^ (m != null ? m.GetHashCode() : 0)) : 0);
            return hashCode;
        }

        public bool Equals(DMessage dMessage)
        {
            return Id == dMessage.Id &&
                    (Data == null ? dMessage.Data == null : dMessage.Data != null && Data.SequenceEqual(dMessage.Data)) &&
                    CreatorId == dMessage.CreatorId &&
                    ServerDate == dMessage.ServerDate &&
                    LocalDate == dMessage.LocalDate &&
                    RelatedMessageId == dMessage.RelatedMessageId &&
                    ChatId == dMessage.ChatId &&
                    Type == dMessage.Type &&
                    (RelatedMessages == null ? dMessage.RelatedMessages == null : dMessage.RelatedMessages != null && RelatedMessages.SequenceEqual(dMessage.RelatedMessages));
        }
    }
}
