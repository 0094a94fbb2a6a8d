/*
 * Opens an email file from disk and wraps it as an IEmailMessage. Outlook .msg files become
 * MsgMessage, and other accepted email files are loaded as MIME and become EmailMessage.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;
using MsgReader.Mime;
using MsgReader.Outlook;

namespace Welletec.Pilot.Client.AutoImport.Eml
{
    internal class EmlReader
    {
        private readonly IContextThreadDispatcher _dispatcher;

        public EmlReader(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        internal IEmailMessage Parse(string filepath)
        {
            // A null or empty path throws ArgumentNullException, and a path not recognised as an
            // email file throws FormatException.
            if (string.IsNullOrEmpty(filepath)) throw new ArgumentNullException();
            if (!filepath.IsEmailFile()) throw new FormatException();
            
            if (filepath.IsMsgEmailFile())
            {
                // The wrapper copies the body and writes the attachments to temporary files inside
                // this using block, before the storage is disposed.
                using (Storage.Message message = new Storage.Message(filepath, FileAccess.Read))
                {
                    return new MsgMessage(message);
                }
            }

            // The file is opened read-only through Pri.LongPath, and FileShare.Read lets other
            // readers open it at the same time.
            using (var stream = Pri.LongPath.File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return new EmailMessage(Message.Load(stream));
            }
        }
    }
}
