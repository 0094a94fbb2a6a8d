/*
 * Video attachment that starts fetching its thumbnail as soon as it is constructed and uses it as
 * the icon. Play commands are ignored until that finishes.
 */
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles
{
    internal class ExternalFileVideoAttachment : ExternalFilePlayableAttachmentBase
    {
        public ExternalFileVideoAttachment(IObject item, IAttachmentsManager attachmentsManager, IProjectionsRepository repository, IDialogService dialogService, IFileLoadOperationFactory loader) : base(item, attachmentsManager, repository, dialogService, loader)
        {
            IsLoading = true;
            // When the object has no thumbnail file, the callback runs at once with null, leaving
            // the icon empty.
            LoadThumbnail(OnThumbnailLoaded);
        }

        private void OnThumbnailLoaded(System.Windows.Media.ImageSource thumbnail)
        {
            Icon = thumbnail;
            IsLoading = false;
        }
    }
}
