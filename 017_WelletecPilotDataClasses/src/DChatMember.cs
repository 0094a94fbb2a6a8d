using System;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// One person's membership in a chat. Tags 1 to 6 are the older wire format; 7 was added for
    /// viewers (members who may read but not write).
    /// </summary>
    [ProtoContract]
    public class DChatMember : INChatMember, IProvideDto<DChatMember>, IClonableTo<DChatMember>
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

        [ProtoMember(7)]
        public bool IsViewerOnly { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DChatMember IProvideDto<DChatMember>.Dto => this;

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
