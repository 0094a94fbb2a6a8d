/*
 * Chat message model: raw byte payload, author, dates, chat, type and nested related messages,
 * plus a wrapper pairing a message with a notify flag. DMessage compares by value; Equals and
 * GetHashCode both read the same eight members, with Data compared by content, so equal messages
 * hash alike.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public class NotifiableDMessage : INotifiableNMessage
    {
        [ProtoMember(1)]
        public DMessage Message { get; set; }

        [ProtoMember(2)]
        public bool IsNotifiable { get; set; }
    }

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

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DMessage IProvideDto<DMessage>.Dto { get { return this; } }
        /// <summary>
        /// Exposes the List&lt;DMessage&gt; as IEnumerable&lt;INMessage&gt; through interface
        /// covariance, without copying it.
        /// </summary>
        IEnumerable<INMessage> INMessage.RelatedMessages { get { return RelatedMessages; } }

        /// <summary>
        /// Ensures RelatedMessages is never null on a newly built message.
        /// </summary>
        public DMessage()
        {
            RelatedMessages = new List<DMessage>();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a plain DMessage.
            if (obj.GetType() != GetType()) return false;
            return Equals((DMessage)obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-XOR combining overflow and wrap instead of throwing.
            unchecked
            {
                var hashCode = Id.GetHashCode();
                // Hashes the array by content to match SequenceEqual in Equals: bytes {1, 2} give
                // (0*31)^1 = 1, then (1*31)^2 = 29, so two arrays with the same bytes hash the
                // same.
                hashCode = (hashCode * 397) ^ (Data != null ? Data.Aggregate(0, (h, b) => (h * 31) ^ b) : 0);
                hashCode = (hashCode * 397) ^ CreatorId;
                hashCode = (hashCode * 397) ^ ServerDate.GetHashCode();
                hashCode = (hashCode * 397) ^ LocalDate.GetHashCode();
                hashCode = (hashCode * 397) ^ ChatId.GetHashCode();
                hashCode = (hashCode * 397) ^ RelatedMessageId.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)Type;
                return hashCode;
            }
        }

        /// <summary>
        /// Data matches when both references are the same (including both null) or both contents
        /// match; one null side never matches. RelatedMessages is left out of equality and hashing.
        /// </summary>
        public bool Equals(DMessage dMessage)
        {
            return Id == dMessage.Id &&
                   (Data == dMessage.Data || (Data != null && dMessage.Data != null && Data.SequenceEqual(dMessage.Data))) &&
                   CreatorId == dMessage.CreatorId &&
                   ServerDate == dMessage.ServerDate &&
                   LocalDate == dMessage.LocalDate &&
                   RelatedMessageId == dMessage.RelatedMessageId &&
                   ChatId == dMessage.ChatId &&
                   Type == dMessage.Type;
        }
    }
}
