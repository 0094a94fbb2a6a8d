/*
 * Presents a MIME message in the same form as the Outlook .msg wrapper, so callers read header
 * values, an HTML body and saved attachment paths the same way for both formats. The constructor
 * builds the HTML body first and reads attachments second. PrepareHtml records which inline parts
 * it embedded into the body. ReadAttachments then skips exactly those parts and writes the rest to
 * temporary files through the base class. The body starts with a generated table of subject,
 * sender, recipients and send date.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MsgReader.Mime;
using MsgReader.Mime.Header;

namespace Welletec.Pilot.Client.AutoImport.Eml
{
    internal class EmailMessage : MsgMessage
    {
        private readonly Message _mimeMessage;
        private List<MessagePart> _inlineImgs = new List<MessagePart>();
        /// <summary>
        /// The call order matters: _inlineImgs is filled only by PrepareHtml, so reading
        /// attachments first would also save the embedded images as files.
        /// </summary>
        public EmailMessage(Message message)
        {
            _mimeMessage = message;
            PrepareHtml();
            ReadAttachments();
        }

        public override string GetValue(string key)
        {
            var value = _mimeMessage.Headers?.GetProperty(key);
            return GetValueBase(value);
        }

        private void ReadAttachments()
        {
            Attachments = new List<string>();
            var attachmentList = _mimeMessage.Attachments.ToArray();
            foreach (var attachment in attachmentList.Except(_inlineImgs))
            {
                AddAttachement(attachment.FileName, attachment.Body);
            }
        }

        private void PrepareHtml()
        {
            HtmlBody = GenerateHeader();

            // The HTML part is preferred over the plain text part. With neither, only the header
            // table remains. A plain text body is appended without conversion to HTML.
            HtmlBody += _mimeMessage.HtmlBody != null
                ? _mimeMessage.HtmlBody.GetBodyAsText()
                : _mimeMessage.TextBody?.GetBodyAsText() ?? string.Empty;

            var attachmentList = _mimeMessage.Attachments.Where(a => a.IsInline);
            foreach (var attachment in attachmentList)
            {
                // An inline part whose content id is not referenced from the body is not recorded,
                // so it is later saved as an ordinary attachment.
                var replaced = ReplaceInlineImg(attachment.ContentId, Path.GetExtension(attachment.FileName), attachment.Body);
                if (replaced)
                {
                    _inlineImgs.Add(attachment);
                }
            }
        }

        private string GenerateHeader()
        {
            // The sender shows as <address> when there is no display name, otherwise as "name"
            // <address>. The angle brackets are written as HTML entities so they display rather
            // than parse as tags.
            var from = string.IsNullOrEmpty(_mimeMessage.Headers.From.DisplayName) ?
                 $"&lt;{_mimeMessage.Headers.From.Address}&gt;" : $"\"{ _mimeMessage.Headers.From.DisplayName}\" &lt;{_mimeMessage.Headers.From.Address}&gt;";
            var toSb = new StringBuilder();

            // Only the first 20 recipient addresses are listed. For example, with 23 recipients
            // the list shows 20 and then the More resource, formatted with 3 and underlined.
            toSb.Append(string.Join(", ", _mimeMessage.Headers.To.Select(x => x.Address).ToArray().Take(20)));
            if (_mimeMessage.Headers.To.ToArray().Length > 20)
            {
                toSb.Append(" <u>" + string.Format(Properties.Resources.More, (_mimeMessage.Headers.To.ToArray().Length - 20)) + "</u>");
            }

            var subject = $"<tr><td width=\"5%\">{Properties.Resources.Subject}</td> <td><b>{_mimeMessage.Headers.Subject}</b></td></tr>";
            var fromHtml = $"<tr><td width=\"5%\">{Properties.Resources.From}</td> <td>{from}</td></tr>";
            var toHtml = $"<tr><td width=\"5%\" valign=\"top\">{Properties.Resources.To}</td> <td>{toSb}</td></tr>";
            // The send date is formatted to minute precision.
            var date = $"<tr><td width=\"5%\">{Properties.Resources.Date}</td> <td>{_mimeMessage.Headers.DateSent.ToString("yyyy-MM-dd HH:mm")}</td></tr>";

            return $"<div><table width=\"1024\">{subject}{fromHtml}{toHtml}{date}</table><hr></div >";
        }
    }
}
