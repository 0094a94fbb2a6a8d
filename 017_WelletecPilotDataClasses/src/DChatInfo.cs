/*
 * Protobuf summary of a chat: the chat itself, its last message, unread message and mention
 * counts, and its relations, exposed through INChatInfo.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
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

        [ProtoMember(5)]
        public bool IsViewerOnly { get; set; }

        [ProtoMember(6)]
        public int UnreadMentionsNumber { get; set; }

        /// <summary>
        /// The explicit interface members return the same protobuf objects, typed as their
        /// interfaces.
        /// </summary>
        INChat INChatInfo.Chat => Chat;
        INMessage INChatInfo.LastMessage => LastMessage;

        DChatInfo IProvideDto<DChatInfo>.Dto => this;

        /// <summary>
        /// Chat, LastMessage and Relations start as empty instances, so they are not null until
        /// someone assigns them.
        /// </summary>
        public DChatInfo()
        {
            Chat = new DChat();
            LastMessage = new DMessage();
            Relations = new List<DChatRelation>();
        }
    }
}
