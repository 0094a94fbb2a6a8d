using System;

namespace Welletec.Pilot.Client.TasksNext.TaskObjectCard
{
    /// <summary>
    /// A task card whose attributes are filled from an object attached to the task.
    /// </summary>
    public interface IAttachmentToTaskValueSetter
    {
        void AutoFillFromAttachment(Guid attachmentId);
    }
}
