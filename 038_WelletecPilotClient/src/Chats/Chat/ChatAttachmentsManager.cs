/*
 * Wraps the shared attachment list for chats in two forms. MessageAttachmentsManager shows a fixed
 * set of attachments given by object ids and hides the attach button. ChatAttachmentsManager fills
 * its list asynchronously from chat relations and stamps each loaded object with the time it was
 * attached, so the list sorts newest first.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public class MessageAttachmentsManager : AttachmentsManager, IChatViewXamlAttachmentsManager
    {
        public MessageAttachmentsManager(IEnumerable<Guid> attached, IViewModelContext viewModelContext)
            : base(viewModelContext, Guid.Empty)
        {
            ShowAttachButton = false;
            LoadAttachments(attached);
        }
    }

    public class ChatAttachmentsManager : AttachmentsManager
    {
        public ChatAttachmentsManager(IViewModelContext viewModelContext)
            : base(viewModelContext, Guid.Empty)
        {
        }

        protected override IComparer AttachmentsSortComparer => AttachmentComparers.AttachedTimeDescending;

        public async Task LoadAttachmentsAsync(IEnumerable<INChatRelation> attachments)
        {
            // Builds the list once so the input is enumerated a single time. With no relations the
            // method returns before any loader is created.
            var rlsList = attachments.ToList();
            if (!rlsList.Any()) return;

            var loader = new AsyncObjectLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher, OperationPriority.Low);

            // Each object is awaited before the next one starts, so objects are appended in
            // relation order. A relation whose object loads as null is skipped.
            foreach (var attach in rlsList)
            {
                var obj = await loader.LoadAsync(attach.ObjectId);
                if (obj != null)
                {
                    var attachmentObject = GetAttachmentObject(obj);
                    attachmentObject.AttachedTime = attach.AttachedTime;
                    _attachments.Add(attachmentObject);
                }
            }
        }
    }
}
