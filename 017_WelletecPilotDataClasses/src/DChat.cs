/*
 * Two chat data holders: a protobuf change notice that carries a chat with flags for rename and
 * description change, and a per-person view of a chat with membership and admin flags.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DChatChange
    {
        [ProtoMember(1)]
        public DChat Chat { get; set; }

        [ProtoMember(2)]
        public bool IsRenamed { get; set; }

        [ProtoMember(3)]
        public bool IsDescriptionChanged { get; set; }

        [ProtoMember(4)]
        public string ThridPartyInfo { get; set; }
    }

    /// <summary>
    /// Has no ProtoContract attribute, unlike its neighbour.
    /// </summary>
    public sealed class DPersonChat
    {
        public DChat DChat { get; set; }

        public bool IsMember { get; set; }

        public bool IsAdmin { get; set; }

        public bool IsLastAdmin { get; set; }
    }
}
