/*
 * Builds an animation attachment whose content is loaded once at construction and exposed through
 * a temporary file path.
 */
using System.Windows.Controls;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles
{
    internal class ExternalFileAnimationAttachment : ExternalFilePlayableAttachmentBase
    {
        public ExternalFileAnimationAttachment(
            IObject item,
            IAttachmentsManager attachmentsManager,
            IProjectionsRepository repository,
            IDialogService dialogService,
            IFileLoadOperationFactory loader)
            : base(item, attachmentsManager, repository, dialogService, loader)
        {
            // IsLoading stays true until the data has been written to a temporary file; only the
            // TempPath and IsLoading updates are posted to the UI thread, while the file write
            // itself runs in the LoadData callback.
            IsLoading = true;
            LoadData(s =>
            {
                var tempFileName = WriteDataStreamToTempFile(s);
                _dialogService.OnUiThreadAsync(() =>
                {
                    TempPath = tempFileName;
                    IsLoading = false;
                });
            });
        }
    }
}
