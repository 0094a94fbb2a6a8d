/*
 * Lists the kinds of BIM external task and defines a protobuf message that carries one kind plus
 * an optional operation id and coordination-model id.
 */
using ProtoBuf;
using System;

namespace Welletec.Pilot.Server.ExternalTasks.BimPretender
{
    [ProtoContract]
    public enum BimExternalTaskType
    {
        /// <summary>
        /// ProcessFile is zero, the enum default, so a message with no task type set reads back as
        /// ProcessFile.
        /// </summary>
        ProcessFile = 0,
        Rebuild = 1,
        Repeat = 2,
        CreateCoordinationModel = 3,
        UpdateCoordinationModel = 4
    }

    [ProtoContract]
    internal class FileProcessInitTaskData
    {
        public FileProcessInitTaskData() { }

        public FileProcessInitTaskData(BimExternalTaskType externalTaskType)
        {
            ExternalTaskType = externalTaskType;
        }

        [ProtoMember(1)]
        public BimExternalTaskType ExternalTaskType { get; set; }

        /// <summary>
        /// Both ids are nullable and stay null unless they are set, because neither constructor
        /// assigns them.
        /// </summary>
        [ProtoMember(2)]
        public Guid? OperationId { get; set; }

        [ProtoMember(3)]
        public Guid? CoordinationModelId { get; set; }
    }
}
