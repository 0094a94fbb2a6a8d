/*
 * Protobuf-serialized message payloads: a text with attached relations, and a list of membership
 * changes with a title.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public class DTextMessageData : INTextMessageData, IProvideDto<DTextMessageData>
    {
        /// <summary>
        /// The attachment list starts empty rather than null, so callers can add without a check.
        /// </summary>
        public DTextMessageData()
        {
            Attachments = new List<DChatRelation>();
        }

        [ProtoMember(1)]
        public string Text { get; set; }

        [ProtoMember(2)]
        public List<DChatRelation> Attachments { get; set; }

        DTextMessageData IProvideDto<DTextMessageData>.Dto
        {
            get { return this; }
        }
    }

    /// <summary>
    /// Every flag is a nullable bool, so a change can leave a flag unset (null), which stays
    /// distinct from an explicit false.
    /// </summary>
    [ProtoContract]
    public class DMemberChange
    {
        [ProtoMember(1)]
        public int PersonId { get; set; }

        [ProtoMember(2)]
        public bool? IsAdded { get; set; }

        [ProtoMember(3)]
        public bool? IsDeleted { get; set; }

        [ProtoMember(4)]
        public bool? IsAdmin { get; set; }

        [ProtoMember(5)]
        public bool? IsNotifiable { get; set; }
    }

    [ProtoContract]
    public class DChatMembersData
    {
        /// <summary>
        /// Has no setter, so the list created in the constructor is the only one; callers can fill
        /// it but never replace it.
        /// </summary>
        [ProtoMember(1)]
        public List<DMemberChange> Changes { get; }

        [ProtoMember(2)]
        public string Title { get; set; }

        public DChatMembersData()
        {
            Changes = new List<DMemberChange>();
        }
    }
}
