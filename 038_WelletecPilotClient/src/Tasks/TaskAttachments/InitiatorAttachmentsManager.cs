/*
 * Shows the initiator attachments common to all the given tasks. After each add or remove done
 * through the base manager, it writes the whole shown list back to every task through one
 * modifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.TaskAttachments
{
    /// <summary>
    /// The initiator's attachments of the tasks the task details show (the ones all of them hold).
    /// Attachments added or removed here are written to each task's initiator attachments.
    /// </summary>
    public class InitiatorAttachmentsManager : AttachmentsManager
    {
        private readonly ITask[] _tasks;

        public InitiatorAttachmentsManager(ITask[] tasks, IViewModelContext viewModelContext, bool isReadonly, Guid sourceId)
            : base(viewModelContext, sourceId)
        {
            _tasks = tasks;
            IsReadonly = isReadonly;
            // Intersection across tasks: [A, B, C] and [B, C, D] load as [B, C]. Aggregate without
            // a seed needs at least one task.
            LoadAttachments(tasks.Select(t => (IEnumerable<Guid>)t.InitiatorAttachments).Aggregate((all, next) => all.Intersect(next)).ToList());
        }

        protected override List<IObject> AddAttachmentsCore(List<IObject> objectsToAdd)
        {
            var added = base.AddAttachmentsCore(objectsToAdd);
            // Saves only when the base actually added something.
            if (added.Any())
                SaveAttachments();
            return added;
        }

        protected override void RemoveAttachmentsCore(List<IAttachment> attachmentsList)
        {
            base.RemoveAttachmentsCore(attachmentsList);
            SaveAttachments();
        }

        private void SaveAttachments()
        {
            // The full current list goes to every task, not just the change, and Apply runs once
            // after all tasks are edited.
            var attachmentIds = Attachments.Select(a => a.StorageItem.Id).ToList();
            var modifier = _repository.NewTaskModifier();
            foreach (var task in _tasks)
                modifier.Edit(task.Id).SetInitiatorAttachments(attachmentIds);
            modifier.Apply();
        }
    }
}
