/*
 * The kinds an external file attachment can be: picture, animation, video, voice or plain file.
 */
namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles
{
    public enum ExternalFileAttachmentKind
    {
        Picture,
        Animation,
        Video,
        Voice,
        File 
    }
}
