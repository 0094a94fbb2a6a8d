/*
 * Finds the stage of a workflow task and checks the states of the stage's tasks. The constructor
 * looks up the type ids for "Task" and "Task_Stage" by name once, using 0 when a type is missing.
 * Each child task is read through the changes context and converted to a workflow task to get its
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.WorkFlow.Converters;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    internal class StageTasksProvider
    {
        private readonly IChangesDetectorContext _context;
        private readonly int _taskTypeId;
        private readonly int _stageTypeId;
        private readonly int _workFlowTypeId;
        private readonly DObjectToWorkFlowTaskConverter _converter;

        public StageTasksProvider(INMetadata metadata, IChangesDetectorContext context)
        {
            _context = context;
            _taskTypeId = GetTaskTypeId(metadata);
            _stageTypeId = GetStageTypeId(metadata);
            _workFlowTypeId = GetWorkFlowTypeId(metadata);
            _converter = new DObjectToWorkFlowTaskConverter(_taskTypeId);
        }

        /// <summary>
        /// Walks up through parents: a task returns the stage above it, climbing again if its
        /// parent is itself a task; null input or any other object type gives null.
        /// </summary>
        public INObject GetStage(INObject givenTask)
        {
            if (givenTask == null)
                return null;

            if (givenTask.TypeId == _taskTypeId)
            {
                var stage = _context.GetObject(givenTask.ParentId);
                return GetStage(stage);
            }

            if (givenTask.TypeId != _stageTypeId)
                return null;

            return givenTask;
        }

        /// <summary>
        /// stage must not be null. The method compares counts: with three child tasks, two
        /// OnValidation and one Completed, 3 equals 3 and the result is true; a stage with no tasks
        /// also gives true, as 0 equals 0.
        /// </summary>
        public bool IsAllStageTasksInState(INObject stage, params State[] states)
        {
            return GetTasksInStates(stage, states).Count == stage.Children.OfType(_taskTypeId).Count();
        }

        public List<INObject> GetTasksInStates(INObject stage, params State[] states)
        {
            var tasks = new List<INObject>();
            foreach (var childId in stage.Children.OfType(_taskTypeId))
            {
                var task = _context.GetObject(childId);
                var workFlowTask = _converter.Convert(task);
                if (states.Contains(workFlowTask.State))
                {
                    tasks.Add(task);
                }
            }

            return tasks;
        }

        private int GetTaskTypeId(INMetadata metadata)
        {
            var taskType = metadata.Types.FirstOrDefault(t => t.Name == "Task");
            return taskType?.Id ?? 0;
        }

        private int GetStageTypeId(INMetadata metadata)
        {
            var stageType = metadata.Types.FirstOrDefault(t => t.Name == "Task_Stage");
            return stageType?.Id ?? 0;
        }

        private int GetWorkFlowTypeId(INMetadata metadata)
        {
            var workFlowType = metadata.Types.FirstOrDefault(t => t.Name == "Task_Workflow");
            return workFlowType?.Id ?? 0;
        }
    }
}
