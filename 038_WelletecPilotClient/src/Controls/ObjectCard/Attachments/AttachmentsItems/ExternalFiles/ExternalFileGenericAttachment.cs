/*
 * Attachment for an external file with no special preview. Its icon is chosen once in the
 * constructor from the file type description for the main file's name.
 */
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles
{
    internal class ExternalFileGenericAttachment : ExternalFileAttachmentBase
    {
        public ExternalFileGenericAttachment(IObject item, IAttachmentsManager attachmentsManager, IProjectionsRepository repository, IDialogService dialogService, IFileLoadOperationFactory loader) : base(item, attachmentsManager, repository, dialogService, loader)
        {
            // FileName reads the first non-thumbnail file, so the icon reflects that file.
            var fileTypeDescription = FileTypeDescription.GetFileTypeDescription(FileName);
            Icon = fileTypeDescription.Icon;
        }
    }
}
