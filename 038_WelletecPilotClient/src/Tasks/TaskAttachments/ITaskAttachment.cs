/*
 * Contract for an item attached to a task. It exposes the stored object, icon, title and type
 * text, selection and visibility flags, deletion and recycle-bin states, agreement and signing
 * progress, an overlay-icon flag and a way to show its properties.
 */
using System.Windows.Media;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Microsoft.Practices.ObjectBuilder2;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;

namespace Welletec.Pilot.Client.Tasks.TaskAttachments
{
    public interface ITaskAttachment
    {
        IObject StorageItem { get; }
        ImageSource Icon { get; }
        string Title { get; }
        string TypeDescription { get; }
        bool IsSelected { get; set; }
        bool IsVisible { get; }
        bool IsDeleted { get; }
        bool IsInRecycleBin { get; }
        IAttachmentsManager AttachmentsManager { get; }
        AgreementProgress AgreementProgress { get; }
        SigningProgressKind SigningProgressKind { get; }
        bool ShowOverlayIcon { get; }
        void ShowProperties();
    }
}
