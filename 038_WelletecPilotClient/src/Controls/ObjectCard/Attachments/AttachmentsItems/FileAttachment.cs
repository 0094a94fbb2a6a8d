/*
 * Models a plain file attachment whose icon and type name come from its file name and whose
 * properties open in the object properties dialog.
 */
using System.Windows.Media;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems
{
    internal class FileAttachment : AttachmentBase
    {
        private FileTypeDescription _fileTypeDescription;

        public FileAttachment(IObject item, IAttachmentsManager attachmentsManager, IProjectionsRepository repository, IDialogService dialogService)
            : base(item, attachmentsManager, repository, dialogService)
        {
        }

        protected override ImageSource GetIcon()
        {
            return FileTypeDescription.Icon;
        }

        protected override string GetTypeDescription()
        {
            return FileTypeDescription.TypeName;
        }

        public override void ShowProperties()
        {
            _dialogService.ShowObjectPropertiesDialog(StorageItem, true);
        }

        private FileTypeDescription FileTypeDescription
        {
            // The description is resolved from Title on first use and then cached; it is first
            // needed during the base constructor's Update, after Title is set, and a later title
            // change does not replace it.
            get { return _fileTypeDescription ?? (_fileTypeDescription = FileTypeDescription.GetFileTypeDescription(Title)); }
        }
    }
}
