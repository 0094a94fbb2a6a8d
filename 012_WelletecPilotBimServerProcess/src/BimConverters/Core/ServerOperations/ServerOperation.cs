using System;
using ProtoBuf;

namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// One entry of the BIM server's operations journal: a file processing, a collision detection,
    /// a model check or a metadata update, with its state and progress.
    /// </summary>
    [ProtoContract]
    public class ServerOperation
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public ServerOperationKind Kind { get; set; }

        [ProtoMember(3)]
        public ServerOperationStatus Status { get; set; }

        [ProtoMember(4)]
        public int UserId { get; set; }

        [ProtoMember(5)]
        public string FileName { get; set; }

        /// <summary>
        /// The object processed: the model file, or the journal of a collision detection or check.
        /// </summary>
        [ProtoMember(6)]
        public Guid IfcObjectId { get; set; }

        [ProtoMember(7)]
        public DateTime TimeStampUtc { get; set; }

        [ProtoMember(8)]
        public DateTime DateFinished { get; set; }

        [ProtoMember(9)]
        public int ProgressValue { get; set; }

        [ProtoMember(10)]
        public string Error { get; set; }

        [ProtoMember(11)]
        public Guid SettingsSource { get; set; }

        /// <summary>
        /// Name of the worker that runs the operation.
        /// </summary>
        [ProtoMember(12)]
        public string Handler { get; set; }
    }
}
