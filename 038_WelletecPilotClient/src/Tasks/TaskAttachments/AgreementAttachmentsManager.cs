/*
 * Restricts an attachments manager to repository objects that pass an injected asynchronous check.
 * Adding files and folders is switched off, the object picker receives the check, and
 * drag-and-drop previews ask the same check before allowing a drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Dialogs;

namespace Welletec.Pilot.Client.Tasks.TaskAttachments
{
    class AgreementAttachmentsManager : AttachmentsManager
    {
        /// <summary>
        /// Decides whether a set of objects may be attached; PreviewDrop reads only its Item1.
        /// </summary>
        private readonly Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> _canOkFunc;

        public AgreementAttachmentsManager(IViewModelContext viewModelContext, Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> canOkFunc, Guid sourceId) : base(viewModelContext, sourceId)
        {
            _canOkFunc = canOkFunc;

            AllowAddFiles = false;
            AllowAddFolders = false;
        }

        protected override string GetFileAttachmentsFilter()
        {
            return LocalizationResources.OpenDocumentXPSDocuments + " (*.xps)|*.xps";
        }

        protected override IEnumerable<INodeViewModel> GetSelectedObjects()
        {
            return _dialogService.ShowObjectsExplorerDialog(_canOkFunc, LocalizationResources.AttachCommandCaption, new DialogOptions(LocalizationResources.ObjectAttachmentsDialogCaption));
        }

        public override VisualElements.Tools.DragAndDrop.PreviewDragDropResult PreviewDrop(IDataObject data)
        {
            var idsToDrop = GetIdsToDrop(data);
            var objectsToDrop = idsToDrop.Select(x => _repository.GetObject(x)).ToList();
            // Task.Run keeps the check's continuations off the caller's synchronization context,
            // so blocking on the result here does not wait on the blocked thread.
            var canDrop = Task.Run(() => _canOkFunc(objectsToDrop)).GetAwaiter().GetResult().Item1;
            // The values 0 and 1 are DragDropEffects.None and Copy: a read-only manager or a
            // rejected set gives None and no preview text.
            var allowDrop = IsReadonly || !canDrop ? 0 : 1;
            return new VisualElements.Tools.DragAndDrop.PreviewDragDropResult(
                (DragDropEffects)allowDrop,
                allowDrop == 0 ? null : PreviewDropString);
        }
    }
}
