/*
 * Carries the attachment ids a plugin set on the task, for delivery to the attachments UI.
 */
using System;

namespace Welletec.Pilot.Client.TasksNext.TaskObjectCard
{
    public class TaskAttachmentsChangedFromExtensionEventArgs : EventArgs
    {
        public Guid[] NewAttachmentsIds { get; }

        public TaskAttachmentsChangedFromExtensionEventArgs(Guid[] newAttachmentsIds)
        {
            NewAttachmentsIds = newAttachmentsIds;
        }
    }
}
