/*
 * Voice attachment with a fixed icon from the theme. It fetches no thumbnail, so IsLoading starts
 * false and the first Play command loads the audio file straight away.
 */
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles
{
    internal class ExternalFileVoiceAttachment : ExternalFilePlayableAttachmentBase
    {
        public ExternalFileVoiceAttachment(IObject item, IAttachmentsManager attachmentsManager, IProjectionsRepository repository, IDialogService dialogService, IFileLoadOperationFactory loader) : base(item, attachmentsManager, repository, dialogService, loader)
        {
            Icon = Icons.Instance.VoiceAttachmentIcon;
        }
    }
}
