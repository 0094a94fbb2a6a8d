using System;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimConverters.Core.ExternalQueue.ExternalTask
{
    /// <summary>
    /// What a "pilot.bim.file.process" task asks for. The numbers are the wire format that every
    /// sender shares: the server's change script (025 S20260803, ProcessChange = 0 with the
    /// change, ForceProcess = 3), the viewer's commands (041) and the server's pretender (051).
    /// </summary>
    [ProtoContract]
    public enum BimExternalTaskType
    {
        /// <summary>
        /// Process the file of the change carried in the task.
        /// </summary>
        ChangeExternalTask = 0,

        /// <summary>
        /// Build the model of the task's object again.
        /// </summary>
        RebuildExternalTask = 1,

        /// <summary>
        /// Repeat the operation named in the task.
        /// </summary>
        RepeatExternalTask = 2,

        /// <summary>
        /// Process the file of the task's object, created or updated as its last processing says.
        /// </summary>
        CreateExternalTask = 3
    }

    [ProtoContract]
    public class FileProcessInitTaskData
    {
        public FileProcessInitTaskData()
        {
        }

        public FileProcessInitTaskData(BimExternalTaskType externalTaskType)
        {
            ExternalTaskType = externalTaskType;
        }

        [ProtoMember(1)]
        public BimExternalTaskType ExternalTaskType { get; set; }

        /// <summary>
        /// The operation to repeat; nullable so an absent id stays distinct from an empty Guid.
        /// </summary>
        [ProtoMember(2)]
        public Guid? OperationId { get; set; }

        [ProtoMember(3)]
        public Guid? CoordinationModelId { get; set; }

        [ProtoMember(4)]
        public DChange Change { get; set; }
    }
}
