using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Welletec.Pilot.XpsRender.Merger;
using Xunit;
using FileInfo = Welletec.Pilot.XpsRender.Merger.FileInfo;

namespace Welletec.Pilot.Tests
{
    // The PDF path of 074's MergerEngine (ComposePdfDocumentAsync) over the merge's page list:
    // MergerEngine itself uses WPF and lives in the desktop library, so its loop is followed here
    // step by step with the classes it joins (FileInfo, SimpleMergedPageInfo, PdfDocumentCache,
    // PdfInternalLinkTransfer) and PDFsharp.
    public class XpsMergerJobTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("xps-merger").FullName;
        private readonly List<string> _opened = new List<string>();

        public void Dispose() => Directory.Delete(_dir, true);

        // Pages are told apart by width; page 1 of each document links to its last page.
        private FileInfo MakePdf(string name, params double[] widths)
        {
            var document = new PdfDocument();
            foreach (var width in widths)
                document.AddPage().Width = XUnit.FromPoint(width);
            document.Pages[0].AddDocumentLink(new PdfRectangle(new XRect(10, 10, 50, 50)), widths.Length);
            var path = Path.Combine(_dir, name);
            document.Save(path);
            return new FileInfo(path, name);
        }

        private static IMergedPageInfo Page(FileInfo file, int number) =>
            new SimpleMergedPageInfo { FileInfo = file, SourcePageNumber = number };

        private Task<PdfDocument> Import(string path, HashSet<int> pageIndices)
        {
            _opened.Add(path);
            return Task.FromResult(PdfReader.Open(path, PdfDocumentOpenMode.Import));
        }

        private async Task<PdfDocument> Compose(params IMergedPageInfo[] pages)
        {
            var pageIndices = pages.GroupBy(x => x.FileInfo.FilePath)
                .ToDictionary(x => x.Key, g => new HashSet<int>(g.Select(x => x.SourcePageNumber - 1)));
            var path = Path.Combine(_dir, Guid.NewGuid() + ".pdf");
            using (var cache = new PdfDocumentCache(Import))
            using (var result = new PdfDocument())
            {
                var links = new PdfInternalLinkTransfer();
                foreach (var pageInfo in pages)
                {
                    var source = await cache.GetOrCreateAsync(pageInfo.FileInfo.FilePath, pageIndices[pageInfo.FileInfo.FilePath]);
                    var page = result.AddPage(source.Pages[pageInfo.SourcePageNumber - 1]);
                    links.PageAdded(source, pageInfo.SourcePageNumber - 1, page, result.PageCount);
                }
                links.RestoreInternalLinks(result);
                result.Save(path);
            }
            return PdfReader.Open(path, PdfDocumentOpenMode.Import);
        }

        private static double[] Widths(PdfDocument document) =>
            document.Pages.Cast<PdfPage>().Select(p => Math.Round(p.Width.Point)).ToArray();

        // The link of a merged page as the page index it leads to (-1: none).
        private static int LinkTarget(PdfDocument document, int pageIndex)
        {
            var annots = document.Pages[pageIndex].Elements.GetArray("/Annots");
            if (annots == null || annots.Elements.Count == 0)
                return -1;
            var annotation = (PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)annots.Elements[0]).Value;
            var target = ((PdfSharp.Pdf.Advanced.PdfReference)annotation.Elements.GetArray("/Dest").Elements[0]).Value;
            return Enumerable.Range(0, document.PageCount).Single(i => ReferenceEquals(document.Pages[i], target));
        }

        [Fact]
        public async Task Two_documents_merge_into_one_with_their_pages_in_order_and_links_kept()
        {
            var a = MakePdf("a.pdf", 200, 210);
            var b = MakePdf("b.pdf", 300, 310, 320);

            var merged = await Compose(Page(b, 3), Page(a, 1), Page(a, 2), Page(b, 1));

            Assert.Equal(new double[] { 320, 200, 210, 300 }, Widths(merged));
            Assert.Equal(2, LinkTarget(merged, 1));
            Assert.Equal(0, LinkTarget(merged, 3));
            Assert.Equal(new[] { b.FilePath, a.FilePath }, _opened);
        }

        [Fact]
        public async Task A_link_to_a_page_left_out_is_dropped_and_one_to_a_repeated_page_takes_its_first_copy()
        {
            var a = MakePdf("a.pdf", 200, 210, 220);

            var withoutTarget = await Compose(Page(a, 1), Page(a, 2));
            Assert.Equal(-1, LinkTarget(withoutTarget, 0));

            var repeated = await Compose(Page(a, 3), Page(a, 1), Page(a, 3));
            Assert.Equal(new double[] { 220, 200, 220 }, Widths(repeated));
            Assert.Equal(0, LinkTarget(repeated, 1));
        }
    }
}
