/*
 * Picture attachment whose icon is the image itself. Loading starts lazily the first time the icon
 * is requested: the thumbnail file is tried first, and if there is none the full picture stream is
 * decoded instead. IsLoading stays true from construction until one of these images is assigned.
 */
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles
{
    internal class ExternalFilePictureAttachment : ExternalFileAttachmentBase
    {
        private bool _isIconRequested;

        public ExternalFilePictureAttachment(IObject item, IAttachmentsManager attachmentsManager, IProjectionsRepository repository, IDialogService dialogService, IFileLoadOperationFactory loader) : base(item, attachmentsManager, repository, dialogService, loader)
        {
            IsLoading = true;
        }

        protected override void OnIconRequested()
        {
            base.OnIconRequested();

            if (_isIconRequested)
            {
                return;
            }

            LoadThumbnail(OnThumbnailLoaded);

            // The flag makes later icon requests skip loading, so each instance starts the
            // thumbnail fetch at most once.
            _isIconRequested = true;
        }

        private void OnThumbnailLoaded(System.Windows.Media.ImageSource thumbnail)
        {
            if (thumbnail == null)
            {
                // No thumbnail: the full picture stream is loaded instead. Because LoadData does
                // not dispatch, decoding is posted to the UI thread here.
                LoadData(imageStream =>
                {
                    _dialogService.UiThreadDispatcher.BeginInvoke(() =>
                    {
                        Icon = GetImageSourceFromStream(imageStream);
                        IsLoading = false;
                    });
                });
            }
            else
            {
                Icon = thumbnail;
                IsLoading = false;
            }
           
        }

        protected override System.Windows.Media.ImageSource GetIcon()
        {
            return _icon;
        }
    }
}
