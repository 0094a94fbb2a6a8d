/*
 * Moves workflow tasks forward by requesting object changes through the changes context. Each
 * state change requests a change of the task and the creation of a history version, made by
 * TaskHistoryChangeHelper and attached as the task's child. Assigned agreement tasks whose
 * executor position holds a person are pushed to InProgress and then OnValidation. Tasks are
 * completed only when their whole stage is OnValidation or Completed and no signature is pending.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    internal class TaskAutoCompleteSwitcher
    {
        private readonly IChangesDetectorContext _context;
        private readonly StageTasksProvider _tasksProvider;

        public TaskAutoCompleteSwitcher(IChangesDetectorContext context)
        {
            _context = context;
            _tasksProvider = new StageTasksProvider(_context.Metadata, _context);
        }

        public void CompleteAssignedTasks(IEnumerable<INObject> tasks)
        {
            foreach (var taskObj in tasks)
            {
                if (!taskObj.IsAgreement())
                    continue;

                // A task that needs a signature is skipped; the tasks after it are still
                // processed.
                if (taskObj.IsSignNeeded(_context))
                    continue;

                if (taskObj.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"].IntValue != (int)State.Assigned)
                    continue;

                var executorId = taskObj.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"].IntValue;
                if (!executorId.HasValue)
                    continue;

                var personId = _context.GetPersonIdOnPosition(executorId.Value);
                if (!personId.HasValue)
                    continue;

                taskObj.Dto.Attributes["Auto_switched_B720819C-4B89-4C61-B10E-0572F91A13A3"] = Convert.ToInt32(true);

                // These are two separate steps, each with its own history version authored by the
                // executor's person, so the history shows InProgress before OnValidation.
                SwitchToState(taskObj, State.InProgress, personId.Value);
                SwitchToState(taskObj, State.OnValidation, personId.Value);
                if (IsStageOnValidationOnCompleted(taskObj))
                {
                    CompleteTask(new DChange(taskObj.Dto, taskObj.Dto));
                }
            }
        }

        public void CompleteTask(INChange change)
        {
            var task = change.New;
            if (task.IsSignNeeded(_context))
                return;

            // The version is built from change.Old, the state before the change, while the
            // INObject overload builds it from the task itself.
            var newVersion = TaskHistoryChangeHelper.CreateTaskVersion(change.Old);
            CompleteTask(newVersion, task);
        }

        /// <summary>
        /// Returns false without any change unless the task is OnValidation, its stage is ready and
        /// no signature is pending.
        /// </summary>
        public bool CompleteTask(INObject task)
        {
            if (task.GetTaskState() != State.OnValidation)
                return false;

            if (!IsStageOnValidationOnCompleted(task))
                return false;

            if (task.IsSignNeeded(_context))
                return false;

            var version = TaskHistoryChangeHelper.CreateTaskVersion(task);
            CompleteTask(version, task);
            return true;
        }

        private void CompleteTask(DObject version, INObject task)
        {
            // The version keeps the task's state before completion. The task itself gets
            // Completed, a completion date equal to the version's UTC creation time, the
            // auto-switched flag and the version as a new child.
            version.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"] = task.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"];

            var newObject = _context.RequestChanging(task);
            newObject.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"] = (long)State.Completed;
            newObject.Attributes["DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082"] = version.Created;
            newObject.Attributes["Auto_switched_B720819C-4B89-4C61-B10E-0572F91A13A3"] = Convert.ToInt32(true);
            newObject.Children.Add(new DChild { ObjectId = version.Id, TypeId = version.TypeId });
            _context.RequestCreate(version);
        }

        public bool IsStageOnValidationOnCompleted(INObject task)
        {
            var stage = _tasksProvider.GetStage(task);
            return _tasksProvider.IsAllStageTasksInState(stage, State.OnValidation, State.Completed);
        }

        public List<INObject> GetTasksToComplete(INObject task)
        {
            var stage = _tasksProvider.GetStage(task);
            return _tasksProvider.GetTasksInStates(stage, State.OnValidation);
        }

        /// <summary>
        /// creatorId is a person id and becomes the version's creator; the version is taken before
        /// the state attribute changes, so it holds the previous state.
        /// </summary>
        private void SwitchToState(INObject task, State state, int creatorId)
        {
            var newVersion = TaskHistoryChangeHelper.CreateTaskVersion(task);
            newVersion.CreatorId = creatorId;

            var newTask = _context.RequestChanging(task);
            newTask.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"] = (long)state;
            newTask.Children.Add(new DChild { ObjectId = newVersion.Id, TypeId = newVersion.TypeId });

            _context.RequestCreate(newVersion);
        }
    }
}
