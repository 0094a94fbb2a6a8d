/*
 * Attachments manager for a task message that loads the given target ids during construction,
 * after the base class has received the context and source id.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;

namespace Welletec.Pilot.Client.Tasks
{
    public class TaskMessageAttachmentsManager : AttachmentsManager
    {
        public TaskMessageAttachmentsManager(IEnumerable<Guid> attached, IViewModelContext viewModelContext, Guid sourceId)
            : base(viewModelContext, sourceId)
        {
            LoadAttachments(attached);
        }
    }
}
