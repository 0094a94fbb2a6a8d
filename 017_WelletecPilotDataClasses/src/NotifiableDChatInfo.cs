using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// A chat as one person sees it: the chat info plus whether that person is a member and gets
    /// notifications from it.
    /// </summary>
    [ProtoContract]
    public class NotifiableDChatInfo
    {
        [ProtoMember(1)]
        public DChatInfo DChatInfo { get; set; }

        [ProtoMember(2)]
        public bool IsNotifiable { get; set; }

        [ProtoMember(3)]
        public bool IsMember { get; set; }
    }
}
