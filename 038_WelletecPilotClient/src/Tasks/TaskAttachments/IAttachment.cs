/*
 * Describes one task attachment as the UI shows it. It combines display data (icon, title, type
 * description) with selection and visibility, deletion and recycle-bin flags, agreement and
 * signing progress and the time it was attached. All of this sits on top of the object, state,
 * synchronization and storage models it inherits. Each attachment also exposes an
 * IAttachmentsManager, the type that holds an observable list of attachments.
 */
using System;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Tasks.TaskAttachments
{
    public interface IAttachment : IObjectItemModel, IStateItemModel, ISynchronizationStateModel, IStorageItemModel
    {
        ImageSource Icon { get; }
        string Title { get; }
        string TypeDescription { get; }
        bool IsSelected { get; set; }
        bool IsVisible { get; }
        bool IsDeleted { get; }
        bool IsInRecycleBin { get; }
        bool IsOutdated { get; }
        /// <summary>
        /// Settable, unlike the other state flags, so outside code can set or clear this flag
        /// itself.
        /// </summary>
        bool IsActualizeNeeded { get; set; }
        IAttachmentsManager AttachmentsManager { get; }
        bool ShowOverlayIcon { get; }
        void ShowProperties();
        AgreementProgress AgreementProgress { get; }
        SigningProgressKind SigningProgressKind { get; }
        /// <summary>
        /// Settable, so the attach time can be assigned after the attachment object exists.
        /// </summary>
        DateTime AttachedTime { get; set; }
    }
}
