/*
 * Attachments manager for a task card, keyed by the task object's id, that treats a freshly loaded
 * attachment list as unchanged.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.TasksNext.Attachments
{        
    public class NextTasksAttachmentsManager : AttachmentsManager
    {
        public NextTasksAttachmentsManager(IViewModelContext viewModelContext, IObject taskObject, 
            IAttachmentToTaskValueSetter attachmentToTaskValueSetter)
            : base(viewModelContext, taskObject.Id, attachmentToTaskValueSetter)
        {
        }

        public override void LoadAttachments(IEnumerable<Guid> attachmentIds, Action attachmentLoadedAction = null)
        {
            // Wrapping the caller's callback clears IsAttachmentsChanged once the base load
            // completes and before the caller is notified, so loading itself never counts as an
            // edit; a null callback is skipped.
            Action loadedAction = () =>
            {
                IsAttachmentsChanged = false;
                attachmentLoadedAction?.Invoke();
            };

            base.LoadAttachments(attachmentIds, loadedAction);
        }
    }
}
