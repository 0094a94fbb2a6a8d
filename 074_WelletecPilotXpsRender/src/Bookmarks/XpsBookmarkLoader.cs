/*
 * Reads the outline of an XPS package and turns each OutlineEntry into a Bookmark with its target,
 * description, 1-based page number and outline level. The document structure part supplies the
 * entries. The fixed document part supplies the PageContent and LinkTarget elements used to
 * resolve each target to a page. Cancellation is checked between steps and yields an empty list,
 * while an ObjectDisposedException yields the list built so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Bookmarks
{
    public class XpsBookmarkLoader : IBookmarkLoader
    {
        public List<Bookmark> LoadBookmarks(DocumentContext context, ITilesManager tilesManager, CancellationToken token)
        {
            List<Bookmark> bookmarks = new List<Bookmark>();
            if (token.IsCancellationRequested) return new List<Bookmark>();
            try
            {
                return context.UseOriginalPackage(package =>
                {
                    // Parts are picked by their XPS content type; a package without a document
                    // structure part gives an empty list.
                    var documentStructurePart = package.GetParts().FirstOrDefault(p => p.ContentType.Equals("application/vnd.ms-package.xps-documentstructure+xml"));

                    if (documentStructurePart != null)
                    {
                        if (token.IsCancellationRequested) return new List<Bookmark>();
                        PackagePart fixedDocument = package.GetParts().FirstOrDefault(p => p.ContentType.Equals("application/vnd.ms-package.xps-fixeddocument+xml"));
                        if (token.IsCancellationRequested) return new List<Bookmark>();
                        using (Stream documentStructureStream = documentStructurePart.GetStream())
                        using (Stream fixedDocumentStream = fixedDocument.GetStream())
                        {
                            if (token.IsCancellationRequested) return new List<Bookmark>();
                            XElement documentStructure = XElement.Load(documentStructureStream);
                            if (token.IsCancellationRequested) return new List<Bookmark>();
                            XElement fixedDoc = XElement.Load(fixedDocumentStream);
                            if (token.IsCancellationRequested) return new List<Bookmark>();

                            // Holds all fixed-document elements in document order, so
                            // GetPageNumber can walk back from a matched element to the
                            // PageContent before it.
                            var linkedPageContent = new LinkedList<XElement>();
                            foreach (var xElement in fixedDoc.Descendants().ToList())
                            {
                                linkedPageContent.AddLast(xElement);
                            }

                            // Page numbers are positions in this list plus one.
                            var pages = fixedDoc.Descendants(fixedDoc.GetDefaultNamespace() + "PageContent").ToList();

                            var outlineEntries = documentStructure.Descendants(documentStructure.GetDefaultNamespace() + "OutlineEntry").ToList();
                            var xsBookmarks = outlineEntries
                                .Select(e =>
                                {
                                    var bookmarkContent = GetBookmarkContent(e.Attribute("OutlineTarget").Value, pages);
                                    return new Bookmark(
                                        bookmarkContent,
                                        e.Attribute("Description").Value,
                                        GetPageNumber(bookmarkContent, linkedPageContent, pages),
                                        int.Parse(e.Attribute("OutlineLevel").Value));
                                })
                                .ToList();
                            bookmarks.AddRange(xsBookmarks);
                        }
                    }

                    return bookmarks;
                });
            }
            catch (ObjectDisposedException)
            {
                return bookmarks;
            }
        }

        /// <summary>
        /// Takes the text after the first '#'. Example: 'doc.fdoc#5' gives 5, so the name of the
        /// fifth PageContent's last LinkTarget is returned, while 'doc.fdoc#Intro' returns 'Intro'.
        /// Without '#', IndexOf gives -1, and Remove(0, 0) leaves the target whole.
        /// </summary>
        private static string GetBookmarkContent(string outlineTarget, List<XElement> pageContents)
        {
            var bookmarkContent = outlineTarget.Remove(0, outlineTarget.IndexOf("#", StringComparison.Ordinal) + 1);
            int pageNumber;
            if (bookmarkContent.Length > 0 && int.TryParse(bookmarkContent, out pageNumber))
            {
                // ElementAtOrDefault gives null for a number outside the list, such as 0 or one
                // past the last page, and the numeric text is then returned unchanged. A page
                // without a LinkTarget gives an empty string.
                var page = pageContents.ElementAtOrDefault(pageNumber - 1);
                if (page != null)
                {
                    //На странице может быть несколько LinkTarget
                    var linkTarget = page.Descendants(page.GetDefaultNamespace() + "LinkTarget").LastOrDefault();
                    if (linkTarget == null) return string.Empty;
                    bookmarkContent = linkTarget.Attribute("Name").Value;
                }
            }

            return bookmarkContent;
        }

        /// <summary>
        /// Finds the first element whose first attribute equals the content, then steps back
        /// through the linked list to the nearest PageContent, which may be the element itself.
        /// That page is matched in pages by its first attribute and returned as its index plus one,
        /// e.g. 3 for the third; no match gives 0.
        /// </summary>
        private static int GetPageNumber(string bookmarkContent, LinkedList<XElement> linkedPageContent, IList<XElement> pages)
        {
            var element = linkedPageContent.FirstOrDefault(e => e.HasAttributes && e.FirstAttribute.Value.Equals(bookmarkContent));
            if (element == null) return 0;

            var currentNode = linkedPageContent.FindLast(element);
            while (!currentNode.Value.Name.LocalName.Equals("PageContent"))
            {
                currentNode = currentNode.Previous;
            }

            var pageContent = pages.First(p => p.FirstAttribute.Value.Equals(currentNode.Value.FirstAttribute.Value));
            return pages.IndexOf(pageContent) + 1;
        }
    }
}
