/*
 * Fills a document template's custom properties from a key/value map, then refreshes the fields in
 * the body and in each section's header and footer so they show the new values. The file name's
 * extension picks the format used both to load the template and to save the result, which is
 * returned as a new in-memory stream.
 */
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Client.Common;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

namespace Welletec.Pilot.Pilot.ECM
{
    public class DocumentProcessor : IDocumentProcessor
    {
        private static DocumentFormat GetFormat(string filename)
        {
            var extension = Path.GetExtension(filename)?.ToLowerInvariant();
            // Matching ignores case; a name with no extension falls through to
            // plain text.
            switch (extension)
            {
                case ".docx":
                    return DocumentFormat.OpenXml;
                case ".odt":
                    return DocumentFormat.OpenDocument;
                case ".rtf":
                    return DocumentFormat.Rtf;
                case ".doc":
                    return DocumentFormat.Doc;
                default:
                    return DocumentFormat.PlainText;
            }
        }

        public Stream Process(Stream inputFile, string fileName, Dictionary<string, string> toReplace)
        {
            DocumentFormat format = GetFormat(fileName);
            return Process(inputFile, format, toReplace);
        }

        private Stream Process(Stream input, DocumentFormat format, Dictionary<string, string> toReplace)
        {
            using (RichEditDocumentServer server = new RichEditDocumentServer())
            {
                server.LoadDocumentTemplate(input, format);
                foreach (var replace in toReplace)
                {
                    // Setting by key overwrites an existing property of the same name, and
                    // properties missing from the map keep their values; fields that show them
                    // change only once updated below.
                    server.Document.CustomProperties[replace.Key] = replace.Value;
                }
                UpdateFields(server.Document);
                foreach (Section section in server.Document.Sections)
                {
                    // Headers and footers are separate sub-documents, so each is opened, has its
                    // fields updated, and is committed by its matching End call.
                    SubDocument header = section.BeginUpdateHeader();
                    UpdateFields(header);
                    section.EndUpdateHeader(header);
                    SubDocument footer = section.BeginUpdateFooter();
                    UpdateFields(footer);
                    section.EndUpdateFooter(footer);
                }

                // The caller owns this stream; it outlives the server disposed at the end of the
                // using block.
                var stream = new MemoryStream();
                server.SaveDocument(stream, format);
                return stream;
            }
        }

        private void UpdateFields(SubDocument document)
        {
            foreach (Field field in document.Fields)
            {
                // A locked field is unlocked so that Update recalculates it, and it stays unlocked
                // in the saved output.
                if (field.Locked)
                {
                    field.Locked = false;
                }
                field.Update();
            }
        }
    }
}
