/*
 * Protobuf-serialized summary of a chat: the chat itself, its last message, the unread count and
 * its relations. The explicit interface properties expose the concrete members through INChatInfo.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public class DChatInfo : INChatInfo, IProvideDto<DChatInfo>
    {
        [ProtoMember(1)]
        public DChat Chat { get; set; }

        [ProtoMember(2)]
        public DMessage LastMessage { get; set; }

        [ProtoMember(3)]
        public int UnreadMessagesNumber { get; set; }

        [ProtoMember(4)]
        public List<DChatRelation> Relations { get; set; }

        INChat INChatInfo.Chat
        {
            get { return Chat; }
        }

        INMessage INChatInfo.LastMessage
        {
            get { return LastMessage; }
        }

        DChatInfo IProvideDto<DChatInfo>.Dto
        {
            get { return this; }
        }

        /// <summary>
        /// Fills all three reference members with empty instances, so a newly built object has no
        /// null Chat, LastMessage or Relations until a caller sets one.
        /// </summary>
        public DChatInfo()
        {
            Chat = new DChat();
            LastMessage = new DMessage();
            Relations = new List<DChatRelation>();
        }
    }
}
