/*
 * Wraps an Outlook .msg message as an IEmailMessage and is also the base class for the MIME
 * wrapper, which reuses its header formatting, inline-image embedding and attachment saving.
 * Construction first builds HtmlBody, replacing cid: references to inline images with base64 data
 * URIs. It then writes every attachment not embedded this way into its own new temporary folder
 * and collects the file paths in Attachments. The protected parameterless constructor lets the
 * subclass skip this and fill the same state itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MsgReader.Outlook;
using Attachment = MsgReader.Outlook.Storage.Attachment;
using Message = MsgReader.Outlook.Storage.Message;

namespace Welletec.Pilot.Client.AutoImport.Eml
{
    internal class MsgMessage : IEmailMessage
    {
        private readonly Message _msgMessage;
        private List<Attachment> _inlineImgAttachments = new List<Attachment>();

        public MsgMessage(Message message)
        {
            _msgMessage = message;
            PrepareHtml();
            ReadAttachments();
        }

        protected MsgMessage() { }

        public List<string> Attachments { get; set; }
        public string HtmlBody { get; protected set; }

        public virtual string GetValue(string key)
        {
            // When Headers is null, the value is null and an empty string is returned.
            var value = _msgMessage.Headers?.GetProperty(key);
            return GetValueBase(value);
        }

        /// <summary>
        /// Converts a header value to text. Null gives an empty string, and any non-string sequence
        /// is joined with single spaces, so items a and b give "a b". Anything else uses ToString.
        /// </summary>
        protected string GetValueBase(object value)
        {
            if (value == null) return string.Empty;
            if (value is IEnumerable && !(value is string))
            {
                var sb = new StringBuilder();
                foreach (var o in value as IEnumerable)
                {
                    sb.AppendFormat("{0} ", o);
                }

                return sb.ToString().TrimEnd();
            }

            return value.ToString();
        }

        private void ReadAttachments()
        {
            Attachments = new List<string>();
            var attachmentList = _msgMessage.Attachments.OfType<Attachment>();
            foreach (var attachment in attachmentList.Except(_inlineImgAttachments))
            {
                AddAttachement(attachment.FileName, attachment.Data);
            }
        }

        protected void AddAttachement(string attachmentFileName, byte[] attachmentData)
        {
            // Each attachment gets a fresh GUID-named folder, so two attachments with the same
            // file name don't overwrite each other. GetFileName drops any directory part of the
            // given name.
            var tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            var tempFile = Path.Combine(tempDir, Path.GetFileName(attachmentFileName));
            File.WriteAllBytes(tempFile, attachmentData);
            Attachments.Add(tempFile);
        }

        private void PrepareHtml()
        {
            // The HTML body is preferred, then plain text, otherwise empty, so ReplaceInlineImg
            // always works on a non-null string.
            HtmlBody = _msgMessage.BodyHtml ?? _msgMessage.BodyText ?? string.Empty;
            
            var attachmentList = _msgMessage.Attachments.OfType<Attachment>().Where(a => a.IsInline);
            foreach (var attachment in attachmentList)
            {
                var replaced = ReplaceInlineImg(attachment.ContentId, Path.GetExtension(attachment.FileName), attachment.Data);
                if (replaced)
                {
                    _inlineImgAttachments.Add(attachment);
                }
            }
        }

        protected bool ReplaceInlineImg(string contentId, string imgType, byte[] imgData)
        {
            var inlineRef = "cid:" + contentId;
            // For example, content id img1 with extension .png gives the reference cid:img1 and
            // the data URI prefix data:image/png;base64,. A null extension leaves the image type
            // empty.
            var b64String = "data:image/" + imgType?.TrimStart('.') + ";base64," + Convert.ToBase64String(imgData);
            // The body is left unchanged and false is returned when it never references the id;
            // otherwise every occurrence is replaced.
            if (!HtmlBody.Contains(inlineRef)) return false;
            HtmlBody = HtmlBody.Replace(inlineRef, b64String);
            return true;
        }
    }
}
