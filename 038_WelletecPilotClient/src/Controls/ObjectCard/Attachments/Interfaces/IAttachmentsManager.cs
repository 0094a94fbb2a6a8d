/*
 * Defines the manager for an attachment container's list. Attachments sit in an
 * ObservableCollection, so bound views see additions and removals. They can be added from node
 * view models or file paths, removed in bulk, or loaded by id, either synchronously with an
 * optional callback or as an awaitable Task. Commands expose these operations to the UI, and
 * IsReadonly and ShowAttachButton are settable switches.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces
{
    public interface IAttachmentsManager
    {
        Guid AttachmentContainerId { get; }
        ObservableCollection<IAttachment> Attachments { get; }
        void RemoveAttachments(IList attachmentsList);
        ICommand RemoveAttachmentsCommand { get; }
        ICommand RemoveSingleAttachmentCommand { get; }
        ICommand ShowAttachmentPropertiesCommand { get; }
        ICommand OpenAttachmentCommand { get; }
        ICommand AddFileAttachmentsCommand { get; }
        ICommand AddObjectAttachmentsCommand { get; }
        void AddObjectAttachments(List<INodeViewModel> objects);
        void AddFileAttachments(List<string> files);
        void LoadAttachments(IEnumerable<Guid> ids, Action attachmentLoadedAction = null);
        Task LoadAttachmentsAsync(IEnumerable<Guid> ids);
        bool IsReadonly { get; set; }
        bool ShowAttachButton { get; set; }
        void OnAttachmentsVisibilityChanged();
        IViewModelContext ViewModelContext { get; }
    }
}
