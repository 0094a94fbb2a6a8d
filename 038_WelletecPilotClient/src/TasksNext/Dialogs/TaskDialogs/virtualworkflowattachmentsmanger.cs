/*
 * Keeps a workflow dialog's attachments in two caller-owned lists, in step with the base
 * AttachmentsManager. Project files and folders are held as storage paths, and other objects as
 * node view models. The constructor loads the starting attachments from both lists, and the add
 * and remove overrides update the matching list before handing over to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.TaskDialogs
{
    internal class VirtualWorkflowAttachmentsManger : AttachmentsManager
    {
        private readonly List<string> _attachmentFileList;
        private readonly List<INodeViewModel> _attachmentNodes;

        public VirtualWorkflowAttachmentsManger(IViewModelContext viewModelContext,
            List<string> attachmentFileList, List<INodeViewModel> attachmentNodes,
            IAttachmentToTaskValueSetter attachmentToTaskValueSetter)
            : base(viewModelContext, Guid.NewGuid(), attachmentToTaskValueSetter)
        {

            _attachmentFileList = attachmentFileList;
            _attachmentNodes = attachmentNodes;

            // File paths are turned into storage item ids, and only IObjectNodeViewModel nodes
            // contribute ids. Union drops duplicates before loading. The base class gets a new
            // random Guid for each instance.
            var fileIds = attachmentFileList.Select((a => _pilotStorage.GetStorageItemId(a)));
            var nodeIds = attachmentNodes.OfType<IObjectNodeViewModel>().Select(n => n.Id);
            var attachmentsToLoad = fileIds.Union(nodeIds);
            LoadAttachments(attachmentsToLoad, null);
        }

        protected override void RemoveAttachment(IAttachment attachment)
        {
            // Nodes are checked first. If no node matches, node is null and Remove returns false,
            // so the file list is searched by storage item id instead.
            var node = _attachmentNodes.OfType<IObjectNodeViewModel>().FirstOrDefault(a => a.StorageItem.Id == attachment.StorageItem.Id);
            var removed = _attachmentNodes.Remove(node);
            if (!removed)
            {
                var file = _attachmentFileList.FirstOrDefault(a => _pilotStorage.GetStorageItemId(a) == attachment.StorageItem.Id);
                _attachmentFileList.Remove(file);
            }
            base.RemoveAttachment(attachment);
        }

        protected override void RemoveAttachmentsCore(List<IAttachment> attachmentsList)
        {
            // Each item goes through RemoveAttachment first, so both lists are updated before the
            // base removal runs.
            foreach (var attach in attachmentsList)
            {
                RemoveAttachment(attach);
            }

            base.RemoveAttachmentsCore(attachmentsList);
        }

        protected override List<IObject> AddAttachmentsCore(List<IObject> objectsToAdd)
        {
            foreach (var o in objectsToAdd)
            {
                // Project files and folders are stored by storage path, the form the constructor
                // maps back to ids. Other objects become node view models built with a storage
                // type filter on the UI dispatcher.
                if (o.IsProjectFile() || o.IsProjectFolder())
                {
                    var file = _pilotStorage.GetStoragePath(o.Id);
                    _attachmentFileList.Add(file);
                }
                else
                {
                    var factory = new NodeViewModelFactory();
                    var nodeProperties = new ObjectsViewProperties(new PilotStorageTypeFilter(ViewModelContext.Context, ViewModelContext.DialogService.UiThreadDispatcher), true, null);
                    var node = factory.Create(o, ViewModelContext, factory, DummyNodeViewModelBehavior.Factory, nodeProperties);
                    _attachmentNodes.Add(node);
                }
            }
            return base.AddAttachmentsCore(objectsToAdd);
        }
    }
}
