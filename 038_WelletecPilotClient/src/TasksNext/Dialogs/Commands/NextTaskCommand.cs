/*
 * Shared building blocks for the task dialogs. NextTaskCommand adds a Modify contract to the
 * simple command, and NextTaskCommandOperations holds static helpers that create, edit or revoke
 * tasks and stages through an INextTaskModifier. Every helper only records changes on a change
 * builder and returns it. Applying the modifier is left to the calling command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.ObjectCard;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    abstract class NextTaskCommand : SimpleCommand
    {
        /// <summary>
        /// Implementations record their changes into the given modifier and return the new state of
        /// the main object. The modifier is not applied.
        /// </summary>
        public abstract INObject Modify(INextTaskModifier modifier, bool isTemplate = false);
    }

    static class NextTaskCommandOperations
    {
        // Создание обычного задания или этапа с учетом шаблона
        public static INextTaskChangeBuilder CreateTask(Guid parentId,
            INType type,
            Guid taskId,
            INPerson currentPerson,
            INextTaskModifier modifier,
            IReadOnlyDictionary<string, DValue> attributes,
            List<Guid> attachments,
            bool isTemplate,
            int? deadlineDays, 
            bool hasCalendarSource)
        {
            var result = modifier.CreateTask(taskId, type, parentId);
            // Every attribute is written as given, with no comparison to stored values, because
            // the task is created just above.
            foreach (var item in attributes)
            {
                var attrName = item.Key;
                var dValue = item.Value;
                result.SetAttribute(attrName, dValue);
            }

            result.SetInitiator(currentPerson.MainPosition())
                  .SetAttachments(attachments);

            // If "deadlineDate" is missing or holds null, a null deadline is passed on. The
            // relative flag is always false at this point.
            attributes.TryGetValue("deadlineDate", out var date);
            result.SetDeadline(date?.DateValue, deadlineDays, false, isTemplate, hasCalendarSource);

            return result;
        }

        /// <summary>
        /// Edits an existing task. Only attributes that differ from the stored task are written,
        /// and the attachments are set to the given id list.
        /// </summary>
        public static INextTaskChangeBuilder EditTask(Guid taskId,
            IContextWrapper context,
            INextTaskModifier modifier,
            IReadOnlyDictionary<string, DValue> attributes,
            List<Guid> attachments)
        {
            var repository = context.GetRepository();
            var result = modifier.EditTask(taskId);
            SaveAttributes(repository.GetObject(taskId), attributes, result, context);

            result.SetAttachments(attachments);

            return result;
        }

        /// <summary>
        /// An edit builder is always opened. "state" is set to revoked only when the task type has
        /// a "state" attribute and a transition to the revoked state is available to the current
        /// person from the task's current attributes. Otherwise the builder holds no state change.
        /// </summary>
        public static INextTaskChangeBuilder RevokeTask(Guid taskId, IContextWrapper context, INextTaskModifier modifier)
        {

            var repository = context.GetRepository();
            var node = repository.GetObject(taskId);
            var result = modifier.EditTask(taskId);
            var stateAttr = node.Type.Attributes.FirstOrDefault(x => x.Name == "state");
            if (stateAttr!=null)
            {
                var transManager = new TransitionManager(repository);
                if (transManager.GetAvailableTransitions(stateAttr, node.Attributes, repository.CurrentPerson())
                    .Any(x => x.StateTo.Equals(SystemStates.TASK_REVOKED_STATE_ID)))
                    result.SetAttribute("state", SystemStates.TASK_REVOKED_STATE_ID);
            }

            return result;
        }

        /// <summary>
        /// This works like RevokeTask, with one difference: a stage whose type has a "state"
        /// attribute but no stored state value is set to revoked even when no transition to that
        /// state is available.
        /// </summary>
        public static INextTaskChangeBuilder RevokeStage(Guid stageId, IContextWrapper context, INextTaskModifier modifier)
        {
            var repository = context.GetRepository();
            var node = repository.GetObject(stageId);
            var result = modifier.EditTask(stageId);
            var stateAttr = node.Type.Attributes.FirstOrDefault(x => x.Name == "state");
            if (stateAttr != null)
            {
                var transManager = new TransitionManager(repository);
                if (transManager.GetAvailableTransitions(stateAttr, node.Attributes, repository.CurrentPerson())
                    .Any(x => x.StateTo.Equals(SystemStates.TASK_REVOKED_STATE_ID)))
                {
                    result.SetAttribute("state", SystemStates.TASK_REVOKED_STATE_ID);
                }
                else if (!node.Attributes.ContainsKey("state"))
                {
                    result.SetAttribute("state", SystemStates.TASK_REVOKED_STATE_ID);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes only the attributes that are new or changed. For example, if the stored values
        /// are {title: "A"} and the incoming ones are {title: "A", note: "B"}, only note is set.
        /// Nothing is written when the old object is null.
        /// </summary>
        internal static void SaveAttributes(IObject oldTaskObject, IReadOnlyDictionary<string, DValue> attributes, ICommonChangeBuilder taskBuilder, IContextWrapper context)
        {
            if (oldTaskObject is null)
                return;

            foreach (var attr in attributes)
            {
                // Inherited attributes are never written, even when their values differ.
                if (ObjectDialogViewModel.IsInheritedAttribute(oldTaskObject.Type, attr.Key))
                    continue;

                var value = attr.Value;
                if (!oldTaskObject.Attributes.TryGetValue(attr.Key, out DValue oldvalue) || !Equals(value, oldvalue))
                {
                    var dValue = attr.Value;
                    taskBuilder.SetAttribute(attr.Key, dValue);
                }
            }
        }
    }
}
