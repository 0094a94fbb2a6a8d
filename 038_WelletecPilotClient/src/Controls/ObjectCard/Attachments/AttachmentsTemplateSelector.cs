/*
 * Chooses the data template for each attachment item from the item's type and whether its manager
 * is read-only. A template property that was never set is returned as null.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments
{
    public class AttachmentsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ExternalFileGenericAttachmentTemplate { get; set; }
        public DataTemplate ExternalFilePictureAttachmentTemplate { get; set; }
        public DataTemplate ExternalFileAnimationAttachmentTemplate { get; set; }
        public DataTemplate ExternalFileVideoAttachmentTemplate { get; set; }
        public DataTemplate ExternalFileVoiceAttachmentTemplate { get; set; }
        public DataTemplate GenericAttachmentTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any item that is not an AttachmentBase falls back to the generic attachment
            // template.
            if (!(item is AttachmentsItems.AttachmentBase attachmentItem))
                return GenericAttachmentTemplate;
            // In editable mode every external file, picture or video alike, uses the generic
            // external-file template. The specialized preview templates below apply only when the
            // manager is read-only.
            if (attachmentItem is AttachmentsItems.ExternalFiles.ExternalFileAttachmentBase && !attachmentItem.AttachmentsManager.IsReadonly)
                return ExternalFileGenericAttachmentTemplate;
            // Read-only external files map to the template for their kind. Any other
            // AttachmentBase falls through to GenericAttachmentTemplate.
            switch (attachmentItem)
            {
                case AttachmentsItems.ExternalFiles.ExternalFilePictureAttachment _:
                    return ExternalFilePictureAttachmentTemplate;
                case AttachmentsItems.ExternalFiles.ExternalFileAnimationAttachment _:
                    return ExternalFileAnimationAttachmentTemplate;
                case AttachmentsItems.ExternalFiles.ExternalFileVideoAttachment _:
                    return ExternalFileVideoAttachmentTemplate;
                case AttachmentsItems.ExternalFiles.ExternalFileVoiceAttachment _:
                    return ExternalFileVoiceAttachmentTemplate;
                case AttachmentsItems.ExternalFiles.ExternalFileGenericAttachment _:
                    return ExternalFileGenericAttachmentTemplate;
                default:
                    return GenericAttachmentTemplate;
            }
        }
    }
}
