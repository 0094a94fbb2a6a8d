using System.Collections.Generic;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace Welletec.Pilot.XpsRender.Merger
{
    /// <summary>
    /// Keeps a source document's internal links (link annotations whose destination, /Dest or a
    /// GoTo action's /D, names a page of the same document) working in the merged document.
    /// PdfSharp copies a page's annotations with it, but a copied destination names a copy of the
    /// target page that is not one of the merged document's pages. Each added page is recorded with
    /// its links; once all pages are in place, a link is pointed at the merged page made from its
    /// target (the first one, when a source page is added more than once), and a link whose target
    /// page was not taken into the merged document is removed.
    /// </summary>
    public class PdfInternalLinkTransfer
    {
        private readonly Dictionary<PdfDocument, Dictionary<int, int>> _resultPageIndices = new Dictionary<PdfDocument, Dictionary<int, int>>();
        private readonly List<PendingLink> _links = new List<PendingLink>();

        /// <summary>
        /// resultPageCount is the merged document's page count once the page is added, so the
        /// page is the last one.
        /// </summary>
        public void PageAdded(PdfDocument sourceDocument, int sourcePageIndex, PdfPage page, int resultPageCount)
        {
            if (!_resultPageIndices.TryGetValue(sourceDocument, out var pageIndices))
            {
                pageIndices = new Dictionary<int, int>();
                _resultPageIndices.Add(sourceDocument, pageIndices);
            }

            if (!pageIndices.ContainsKey(sourcePageIndex))
                pageIndices.Add(sourcePageIndex, resultPageCount - 1);

            var sourcePage = sourceDocument.Pages[sourcePageIndex];
            var sourceAnnotations = sourcePage.Elements.GetArray("/Annots");
            var annotations = page.Elements.GetArray("/Annots");
            if (sourceAnnotations == null || annotations == null)
                return;

            // The copied /Annots array holds the source's annotations in the same order.
            var count = System.Math.Min(sourceAnnotations.Elements.Count, annotations.Elements.Count);
            for (var i = 0; i < count; i++)
            {
                var sourceAnnotation = GetDictionary(sourceAnnotations.Elements[i]);
                var annotation = GetDictionary(annotations.Elements[i]);
                if (sourceAnnotation == null || annotation == null)
                    continue;
                if (sourceAnnotation.Elements.GetName("/Subtype") != "/Link")
                    continue;

                var sourceDestination = GetDestination(sourceAnnotation);
                if (sourceDestination == null || sourceDestination.Elements.Count == 0)
                    continue;

                var targetReference = sourceDestination.Elements[0] as PdfReference;
                if (targetReference == null)
                    continue;

                var targetIndex = IndexOfPage(sourceDocument, targetReference);
                if (targetIndex < 0)
                    continue;

                _links.Add(new PendingLink(page, annotations.Elements[i], annotation, sourceDocument, targetIndex));
            }
        }

        public void RestoreInternalLinks(PdfDocument resultDocument)
        {
            foreach (var link in _links)
            {
                var destination = GetDestination(link.Annotation);
                if (destination != null
                    && _resultPageIndices[link.SourceDocument].TryGetValue(link.TargetPageIndex, out var resultIndex))
                {
                    destination.Elements[0] = resultDocument.Pages[resultIndex].Reference;
                    continue;
                }

                link.Page.Elements.GetArray("/Annots")?.Elements.Remove(link.AnnotationItem);
            }

            _links.Clear();
        }

        private static PdfArray GetDestination(PdfDictionary annotation)
        {
            var destination = GetArray(annotation.Elements["/Dest"]);
            if (destination != null)
                return destination;

            var action = GetDictionary(annotation.Elements["/A"]);
            if (action == null || action.Elements.GetName("/S") != "/GoTo")
                return null;

            return GetArray(action.Elements["/D"]);
        }

        private static int IndexOfPage(PdfDocument document, PdfReference pageReference)
        {
            var pages = document.Pages;
            for (var i = 0; i < pages.Count; i++)
            {
                if (ReferenceEquals(pages[i].Reference, pageReference)
                    || ReferenceEquals(pages[i], pageReference.Value))
                    return i;
            }

            return -1;
        }

        private static PdfDictionary GetDictionary(PdfItem item)
        {
            return (item as PdfReference)?.Value as PdfDictionary ?? item as PdfDictionary;
        }

        private static PdfArray GetArray(PdfItem item)
        {
            return (item as PdfReference)?.Value as PdfArray ?? item as PdfArray;
        }

        private class PendingLink
        {
            public PendingLink(PdfPage page, PdfItem annotationItem, PdfDictionary annotation, PdfDocument sourceDocument, int targetPageIndex)
            {
                Page = page;
                AnnotationItem = annotationItem;
                Annotation = annotation;
                SourceDocument = sourceDocument;
                TargetPageIndex = targetPageIndex;
            }

            public PdfPage Page { get; }
            public PdfItem AnnotationItem { get; }
            public PdfDictionary Annotation { get; }
            public PdfDocument SourceDocument { get; }
            public int TargetPageIndex { get; }
        }
    }
}
