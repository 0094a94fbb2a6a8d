/*
 * Maps a workflow task to a stored object and back, keeping each task field in an attribute under
 * a fixed key; the object's type id comes from DObjectTypeId, which is 0 unless a task type id is
 * passed to the constructor.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow.Converters
{
    public class DObjectToWorkFlowTaskConverter : IDatabaseEntityConverter<INObject, WorkFlowTask>
    {
        public DObjectToWorkFlowTaskConverter(int taskTypeId = 0)
        {
            DObjectTypeId = taskTypeId;
        }

        public int DObjectTypeId { get; set; }
        public INObject Convert(WorkFlowTask entity)
        {
            var @object = new DObject();
            @object.Id = entity.Id;
            @object.Created = entity.Created;
            @object.ParentId = entity.ParentId;
            // State and Kind are stored as long numbers and cast back through int when read.
            @object.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"] = (long)entity.State;
            @object.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"] = entity.TaskExecutorPositionId;
            @object.Attributes["TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05"] = entity.DeadLine;
            // The flag is stored as text, "True" or "False", and parsed back in the reverse
            // conversion.
            @object.Attributes["TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264"] = entity.WithValidationPhase.ToString();
            @object.Attributes["Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7"] = entity.TaskInitiatorPositionId;
            @object.Attributes["TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC"] = (long)entity.Kind;
            // Set after the attributes; one converter stamps every object it produces with the
            // same type id.
            @object.TypeId = DObjectTypeId;

            return @object;
        }

        public WorkFlowTask Convert(INObject entity)
        {
            var workFlowTask = new WorkFlowTask();
            workFlowTask.Id = entity.Id;
            workFlowTask.Created = entity.Created;
            workFlowTask.ParentId = entity.ParentId;
            // State, executor, initiator, deadline and kind are read from the same keys the
            // forward conversion writes.
            workFlowTask.State = (State)(int)entity.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"].IntValue.Value;
            workFlowTask.TaskExecutorPositionId = entity.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"].IntValue.Value;
            workFlowTask.TaskInitiatorPositionId = entity.Attributes["Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7"].IntValue.Value;
            workFlowTask.DeadLine = entity.Attributes["TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05"].DateValue.Value;
            workFlowTask.Kind = (TaskKind)(int)entity.Attributes["TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC"].IntValue.Value;

            // Text that Boolean.TryParse rejects yields false instead of an exception; "true" in
            // any letter case parses as true.
            if (!Boolean.TryParse(entity.Attributes["TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264"].StrValue,
                out var withValidationPhase))
                withValidationPhase = false;

            workFlowTask.WithValidationPhase = withValidationPhase;

            return workFlowTask;
        }
    }
}
