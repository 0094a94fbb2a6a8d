/*
 * Holds one queued external task as a mutable protobuf record whose members are written by field
 * numbers 1 to 16. Through IProvideDto it serves as its own DTO, handing back this instance rather
 * than a copy.
 */
using System;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// A task handed to an outside worker (for example the BIM server) through the task queue.
    /// </summary>
    [ProtoContract]
    public class DExternalTask : INExternalTask, IProvideDto<DExternalTask>
    {
        /// <summary>
        /// The ProtoMember numbers identify fields on the wire; renumbering one makes data written
        /// earlier read into the wrong member.
        /// </summary>
        [ProtoMember(1)]
        public Guid Id { get; set; }

        /// <summary>
        /// The related ids are nullable, so a task need not belong to any object, project, source
        /// or group.
        /// </summary>
        [ProtoMember(2)]
        public Guid? ObjectId { get; set; }

        [ProtoMember(3)]
        public Guid? ProjectId { get; set; }

        [ProtoMember(4)]
        public Guid? SourceId { get; set; }

        [ProtoMember(5)]
        public Guid? GroupId { get; set; }

        [ProtoMember(6)]
        public string Type { get; set; }

        [ProtoMember(7)]
        public ExternalTaskState State { get; set; }

        [ProtoMember(8)]
        public int InitiatorId { get; set; }

        [ProtoMember(9)]
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// DateStarted and DateFinished stay null until set, while DateCreated always holds a
        /// value, default(DateTime) when never assigned.
        /// </summary>
        [ProtoMember(10)]
        public DateTime? DateStarted { get; set; }

        [ProtoMember(11)]
        public DateTime? DateFinished { get; set; }

        /// <summary>
        /// Name of the worker that took the task.
        /// </summary>
        [ProtoMember(12)]
        public string Handler { get; set; }

        [ProtoMember(13)]
        public bool IsCanceled { get; set; }

        /// <summary>
        /// The payload is kept as raw bytes; this class does not fix its layout.
        /// </summary>
        [ProtoMember(14)]
        public byte[] TaskData { get; set; }

        [ProtoMember(15)]
        public string Progress { get; set; }

        [ProtoMember(16)]
        public string Additional { get; set; }

        /// <summary>
        /// Hidden from the debugger because it is the object itself and would only repeat its
        /// members.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DExternalTask IProvideDto<DExternalTask>.Dto => this;
    }
}
