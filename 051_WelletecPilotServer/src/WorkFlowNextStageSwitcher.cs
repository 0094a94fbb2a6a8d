/*
 * Moves a workflow forward by activating its next tasks. GetTasksToActivate asks
 * StageTasksProvider for the object's tasks, passing the Completed and None states. ActivateTasks
 * then takes each task whose state attribute holds 0 and creates a history version for it. An
 * agreement task whose attachments are all signed by its executor's position is completed at once.
 * Any other such task is assigned. All changes go through the shared change context as a change
 * request on the task plus a create request for the version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    class WorkFlowNextStageSwitcher
    {
        private readonly IChangesDetectorContext _context;
        private readonly StageTasksProvider _tasksProvider;

        public WorkFlowNextStageSwitcher(INMetadata metadata, IChangesDetectorContext context)
        {
            _context = context;
            _tasksProvider = new StageTasksProvider(metadata, context);
        }

        public List<INObject> GetTasksToActivate(INObject o)
        {
            return _tasksProvider.GetTasksWithState(o, State.Completed, State.None);
        }

        public IEnumerable<INObject> ActivateTasks(IEnumerable<INObject> tasks)
        {
            var list = new List<INObject>();
            foreach (var task in tasks)
            {
                // Tasks with any other state value are skipped and left out of the returned list,
                // so the result can be shorter than the input.
                if (task.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"].IntValue == 0)
                {
                    var taskVersion = TaskHistoryChangeHelper.CreateTaskVersion(task);
                    INObject assigned = null;
                    // Agreement tasks whose attachments are already signed skip the assigned step.
                    if (task.IsAgreement() && IsAllAttachmentsHasSign(task))
                        assigned = CompleteTask(task, taskVersion);
                    else assigned = AssignTask(task, taskVersion);
                    list.Add(assigned);
                }
            }
            return list;
        }

        private DObject CompleteTask(INObject task, DObject version)
        {
            // Copies the task's current state onto the version before the task itself is changed,
            // so the version keeps the earlier state.
            version.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"] = task.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"];
            var result = _context.RequestChanging(task);
            result.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"] = (long)State.Completed;
            // Using the version's creation time makes the completion date match the history entry.
            result.Attributes["DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082"] = version.Created;
            result.Attributes["Auto_switched_B720819C-4B89-4C61-B10E-0572F91A13A3"] = (long)Convert.ToInt32(true);
            // Links the new version as a child of the changed task, and the version itself is then
            // requested for creation.
            result.Children.Add(new DChild { ObjectId = version.Id, TypeId = version.TypeId });
            _context.RequestCreate(version);
            return result;
        }

        private DObject AssignTask(INObject task, DObject version)
        {
            var result = _context.RequestChanging(task);
            {
                result.Children.Add(new DChild { ObjectId = version.Id, TypeId = version.TypeId });
                result.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"] = (long)State.Assigned;
                result.Attributes["DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD"] = DateTime.UtcNow;

                // The deadline is set only when a relative deadline exists and parses. Otherwise
                // the deadline attribute is left unchanged.
                if (task.Attributes.ContainsKey("TaskRelativeDeadline f28eafc7-63cc-4c46-be2f-cabc76cdd4dd"))
                {
                    var relativeDeadline = task.Attributes["TaskRelativeDeadline f28eafc7-63cc-4c46-be2f-cabc76cdd4dd"];
                    var deadlineInfo = DeadlineSplit.Parse(relativeDeadline.StrValue);
                    if (deadlineInfo != null)
                    {
                        var newDeadline = DeadlineSplitCalculator.GetNewDeadlineFromNow(deadlineInfo);
                        result.Attributes["TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05"] = newDeadline;
                    }
                }
            }
            _context.RequestCreate(version);
            return result;
        }

        /// <summary>
        /// Returns true only if there is at least one attachment and each one has an XPS-like file
        /// carrying a non-null signature made from the task's executor position. No attachments
        /// gives false.
        /// </summary>
        private bool IsAllAttachmentsHasSign(INObject task)
        {
            var attachments = task.Relations.Where(x => x.Type == RelationType.Attachments).Select(x => x.TargetId).ToList();
            if (attachments.Count == 0)
                return false;
            bool allSigned = false;
            foreach (var id in attachments)
            {
                // Only the first XPS-like file of each attachment is checked.
                var file = _context.GetObject(id).ActualFileSnapshot.Files.FirstOrDefault(x => x.Name.IsXpsAlike());
                if (file == null)
                    return false;
                // Any attachment that fails returns false at once, so reaching the end means every
                // attachment passed.
                allSigned = file.Signatures.Any(signature => signature.Sign != null && signature.PositionId == task.GetExecutorPosition());
                if (!allSigned)
                    return false;
            }

            return allSigned;
        }
    }
}
