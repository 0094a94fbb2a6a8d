/*
 * Builds a mail from attachments and recipients, sends it, and turns the int result into error
 * text.
 */
namespace Welletec.Pilot.Core
{
    public interface IMapi
    {
        void AddAttachment(string file);

        bool AddRecipientTo(string email);

        int SendMail(string subject, string body);

        string GetError(int error);
    }
}
