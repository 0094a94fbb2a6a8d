/*
 * Describes one attachment as a view item. On top of the object, state, synchronization and
 * storage models it inherits, it exposes an icon, title and type description, selection and
 * visibility, deletion, recycle-bin, outdated and forbidden flags, agreement, annotation and
 * signing progress, and the time it was attached. Each attachment links back to its
 * IAttachmentsManager.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.AnnotationsIndicator;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.TasksNext.Agreement;
using System;
using System.Windows.Media;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces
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
        bool IsActualizeNeeded { get; set; }
        bool IsForbidden { get; }
        IAttachmentsManager AttachmentsManager { get; }
        bool ShowOverlayIcon { get; }
        void ShowProperties();
        AgreementProgress AgreementProgress { get; }
        AnnotationIndicatorState AnnotationIndicatorState { get; }

        SigningProgressKind SigningProgressKind { get; }

        DateTime AttachedTime { get; set; }
    }
}
