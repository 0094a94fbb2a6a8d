// Stand-in for DevExpress.XtraRichEdit (RichEdit.v*.Core.dll): the document server that opens a
// word-processing document, fills its custom properties and fields and saves it. The document engine
// is not here: a document is kept as the bytes it was loaded from and saved unchanged; it has one
// section and no fields.
using System;
using System.Collections.Generic;
using System.IO;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public enum DocumentFormat
    {
        PlainText,
        Rtf,
        OpenXml,
        OpenDocument,
        Doc
    }

    public class RichEditDocumentServer : IDisposable
    {
        private byte[] _content = Array.Empty<byte>();

        public Document Document { get; private set; } = new Document();

        public void LoadDocumentTemplate(Stream stream, DocumentFormat format)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                _content = ms.ToArray();
            }
            Document = new Document();
        }

        public void SaveDocument(Stream stream, DocumentFormat format)
        {
            stream.Write(_content, 0, _content.Length);
        }

        public void Dispose()
        {
        }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    public class Field
    {
        public bool Locked { get; set; }

        public void Update()
        {
        }
    }

    public class SubDocument
    {
        public IList<Field> Fields { get; } = new List<Field>();
    }

    public class Section
    {
        public SubDocument BeginUpdateHeader() => new SubDocument();

        public void EndUpdateHeader(SubDocument header)
        {
        }

        public SubDocument BeginUpdateFooter() => new SubDocument();

        public void EndUpdateFooter(SubDocument footer)
        {
        }
    }

    public class Document : SubDocument
    {
        public IDictionary<string, object> CustomProperties { get; } = new Dictionary<string, object>();

        public IList<Section> Sections { get; } = new List<Section> { new Section() };
    }
}
