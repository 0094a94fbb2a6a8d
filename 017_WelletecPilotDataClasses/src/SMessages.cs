/*
 * Protobuf contracts for chat data: member changes with a chat title, a message with its notify
 * flag, and relations from a chat to objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DMemberChange
    {
        [ProtoMember(1)] public int PersonId { get; set; }

        /// <summary>
        /// The nullable flags let a change carry only some flags; null leaves a flag unstated,
        /// distinct from false.
        /// </summary>
        [ProtoMember(2)] public bool? IsAdded { get; set; }

        [ProtoMember(3)] public bool? IsDeleted { get; set; }

        [ProtoMember(4)] public bool? IsAdmin { get; set; }

        [ProtoMember(5)] public bool? IsNotifiable { get; set; }

        [ProtoMember(6)] public bool? IsViewerOnly { get; set; }
    }

    [ProtoContract]
    public class DChatMembersData
    {
        /// <summary>
        /// Get-only, so the constructor's list is the only one it can hold, and entries are added
        /// to it.
        /// </summary>
        [ProtoMember(1)] public List<DMemberChange> Changes { get; }

        [ProtoMember(2)] public string Title { get; set; }

        [ProtoMember(3)] public string ThridPartyInfo { get; set; }

        public DChatMembersData()
        {
            Changes = new List<DMemberChange>();
        }
    }

    [ProtoContract]
    public class NotifiableDMessage : INotifiableNMessage
    {
        [ProtoMember(1)] public DMessage Message { get; set; }

        [ProtoMember(2)] public bool IsNotifiable { get; set; }
    }

    [ProtoContract]
    public class DChatRelation : INChatRelation, IProvideDto<DChatRelation>
    {
        [ProtoMember(1)] public Guid ObjectId { get; set; }

        [ProtoMember(2)] public ChatRelationType Type { get; set; }

        [ProtoMember(3)] public Guid? MessageId { get; set; }

        [ProtoMember(4)] public bool IsDeleted { get; set; }

        /// <summary>
        /// Hidden from the debugger's variable view; returns this instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DChatRelation IProvideDto<DChatRelation>.Dto => this;

        /// <summary>
        /// Has no ProtoMember, so protobuf-net does not write it, and a deserialized relation has
        /// the default DateTime here.
        /// </summary>
        public DateTime AttachedTime { get; set; }
    }
}
