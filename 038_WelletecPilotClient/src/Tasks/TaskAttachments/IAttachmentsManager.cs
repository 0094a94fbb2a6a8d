/*
 * Defines the manager behind a task's attachment list. It holds an observable collection of
 * attachments together with a single container id. It exposes commands to add, remove, open and
 * inspect attachments, and it loads attachments by id either with an optional completion callback
 * or as an awaitable Task.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Common;

namespace Welletec.Pilot.Client.Tasks.TaskAttachments
{
    public interface IAttachmentsManager
    {
        Guid AttachmentContainerId { get; }
        /// <summary>
        /// An ObservableCollection, so bound views get a notice for each addition and removal.
        /// </summary>
        ObservableCollection<IAttachment> Attachments { get; }
        ICommand RemoveAttachmentsCommand { get; }
        ICommand RemoveSingleAttachmentCommand { get; }
        ICommand ShowPropertiesCommand { get; }
        ICommand OpenAttachmentCommand { get; }
        ICommand AddFileAttachmentsCommand { get; }
        ICommand AddObjectAttachmentsCommand { get; }
        void AddObjectAttachments(List<Welletec.Pilot.VisualElements.Controls.INodeViewModel> objects);
        void AddFileAttachments(List<string> files);
        /// <summary>
        /// The callback defaults to null, so callers that need no notice can leave it out;
        /// LoadAttachmentsAsync takes the same ids and can be awaited.
        /// </summary>
        void LoadAttachments(IEnumerable<Guid> ids, Action attachmentLoadedAction = null);
        Task LoadAttachmentsAsync(IEnumerable<Guid> ids);
        /// <summary>
        /// Both flags have setters, so the owner can switch editing and the attach button on the
        /// fly.
        /// </summary>
        bool IsReadonly { get; set; }
        bool ShowAttachButton { get; set; }
        void OnAttachmentsVisibilityChanged();
        IViewModelContext ViewModelContext { get; }
    }
}
