using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PdfSharp.Pdf;

namespace Welletec.Pilot.XpsRender.Merger
{
    /// <summary>
    /// The source documents of one PDF merge, each opened once: the first request for a file path
    /// opens it through the import function (with the page indices the merge takes from it), later
    /// requests get the same document. Disposing the cache disposes every document it opened.
    /// </summary>
    public class PdfDocumentCache : IDisposable
    {
        private readonly Func<string, HashSet<int>, Task<PdfDocument>> _importDocument;
        private readonly Dictionary<string, Task<PdfDocument>> _documents = new Dictionary<string, Task<PdfDocument>>();

        public PdfDocumentCache(Func<string, HashSet<int>, Task<PdfDocument>> importDocument)
        {
            _importDocument = importDocument;
        }

        public Task<PdfDocument> GetOrCreateAsync(string filePath, HashSet<int> pageIndices)
        {
            if (!_documents.TryGetValue(filePath, out var document))
            {
                document = _importDocument(filePath, pageIndices);
                _documents.Add(filePath, document);
            }

            return document;
        }

        public void Dispose()
        {
            foreach (var document in _documents.Values)
            {
                if (document.Status == TaskStatus.RanToCompletion)
                    document.Result?.Dispose();
            }

            _documents.Clear();
        }
    }
}
