/*
 * Compares two documents in one of two modes. Text mode reads each document's glyph runs and table
 * cells and removes the glyphs that the table engine handles itself. It diffs the remaining text
 * with diff-match-patch as one character stream and maps each removed chunk back onto glyph
 * rectangles, grouped per line and per page. Overlay mode goes to CompareViaOverlayEngineAsync,
 * and the orphan-area, blank-page and overlay-to-DiffResult helpers work in that coordinate space.
 * One CompareProgressCounter is shared across a run: each document read reports exactly
 * TEXT_DOCUMENT_STEPS and the diff reports one final step. Every side yields one DiffResult per
 * page, holding its highlight rects plus vertical and horizontal scroll marks.
 */
using Welletec.Pilot.DocumentComparer.DataStructures;
using DiffMatchPatch;
using Welletec.Pilot.DocumentComparer.OverlayEngine;
using Welletec.Pilot.XpsRender.TileRender;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.DocumentComparer
{
    public partial class PageAnalyzer : IPageAnalyzer
    {
        /// <summary>
        /// Compares every page of both documents, because it passes null for both page selections.
        /// </summary>
        public async Task<ComparedDocs> GetDifferenceParallelAsync(DocumentContext doc1, DocumentContext doc2,
            CompareEngineMode mode, Rect compareRect)
        {
            // The Rect argument picks the overload that takes a single rectangle, not the
            // CompareArea one.
            return await GetDifferenceParallelAsync(doc1, doc2, mode, compareRect, null, null);
        }

        /// <summary>
        /// Параллельное сравнение двух документов.
        /// </summary>
        /// <param name="doc1">Первый контекст документа</param>
        /// <param name="doc2">Второй контекст документа</param>
        /// <param name="mode">Режим сравнения.</param>
        /// <param name="compareRect">Прямоугольник, определяющий область на странице для сравнения.</param>
        /// <param name="leftPages">
        /// Номера страниц для левого(первого) документа. Если null - то будут сравниваться все страницы документа.
        /// </param>
        /// <param name="rightPages">
        /// Номера страниц для правого(второго) документа. Если null - то будут сравниваться все страницы документа.
        /// </param>
        /// <returns></returns>
        public Task<ComparedDocs> GetDifferenceParallelAsync(DocumentContext doc1, DocumentContext doc2, CompareEngineMode mode, Rect compareRect,
            int[] leftPages, int[] rightPages)
        {
            // Wraps the one rectangle with CompareArea.Same, so both sides are cut by the same
            // rectangle.
            return GetDifferenceParallelAsync(doc1, doc2, mode, CompareArea.Same(compareRect), leftPages, rightPages);
        }

        /// <summary>
        /// Parallel compare, with a per-side compare area and the matching page mapping.
        /// Convenience overload without cancellation or progress.
        /// </summary>
        public Task<ComparedDocs> GetDifferenceParallelAsync(DocumentContext doc1, DocumentContext doc2,
            CompareEngineMode mode, CompareArea area, int[] leftPages, int[] rightPages)
        {
            // Runs without cancellation (CancellationToken.None) and without progress reporting
            // (null).
            return GetDifferenceParallelAsync(doc1, doc2, mode, area, leftPages, rightPages, CancellationToken.None, null);
        }

        /// <summary>
        /// Strongly-typed async compare with cancellation and progress support.
        /// </summary>
        public async Task<ComparedDocs> GetDifferenceParallelAsync(DocumentContext doc1, DocumentContext doc2,
            CompareEngineMode mode, CompareArea area, int[] leftPages, int[] rightPages,
            CancellationToken cancellationToken, IProgress<CompareProgressInfo> progress)
        {
            // A null area becomes CompareArea.None, because text mode reads area.Left and
            // area.Right below and would otherwise dereference null.
            area = area ?? CompareArea.None;
            var engine = new CompareProgressCounter(progress);
            switch (mode)
            {
                case CompareEngineMode.Text:
                {
                    // The total is 2 × 1000 + 1 = 2001. Each document read advances exactly
                    // TEXT_DOCUMENT_STEPS, and the single Step after the diff supplies the last
                    // unit.
                    engine.AddTotal(TEXT_DOCUMENT_STEPS * 2 + 1);
                    var dataFirst = new PageAnalyzerData();
                    var dataSecond = new PageAnalyzerData();
                    var firstTables = new List<DocumentTable>();
                    var secondTables = new List<DocumentTable>();
                    // The documents are read one after the other, so the second read starts only
                    // after the first has finished. Each read also appends its tables to the list
                    // passed in.
                    var pageElementsFirst = await ReadSTextDocumentAsync(doc1,
                        firstTables, leftPages, engine, cancellationToken);
                    var pageElementsSecond = await ReadSTextDocumentAsync(doc2,
                        secondTables, rightPages, engine, cancellationToken);
                    // Cancellation is checked here for the last time, since the diff that follows
                    // cannot be cancelled.
                    cancellationToken.ThrowIfCancellationRequested();
                    dataFirst.PrepareData(pageElementsFirst);
                    dataSecond.PrepareData(pageElementsSecond);
                    var result = GetTextDifference(area.Left, area.Right, leftPages, rightPages, dataFirst, dataSecond,
                        firstTables, secondTables);
                    engine.Step();
                    return result;
                }

                case CompareEngineMode.Overlay:
                {
                    return await CompareViaOverlayEngineAsync(area, doc1, doc2, leftPages, rightPages,
                        engine, cancellationToken);
                }
            }

            // An unhandled mode returns two empty result lists rather than throwing.
            return new ComparedDocs(new List<DiffResult>(), new List<DiffResult>(), DocPointsSortMode.InterleavedByPage);
        }

        /// <summary>
        /// Only releases the slot. The caller must already have taken it, for example by waiting on
        /// the semaphore, before calling. The finally block returns the slot even when compare
        /// throws, and the exception then surfaces through the returned task.
        /// </summary>
        private static Task<T> RunReleasingSlot<T>(SemaphoreSlim slots, Func<T> compare)
        {
            return Task.Run(() =>
            {
                try
                {
                    return compare();
                }
                finally
                {
                    slots.Release();
                }
            });
        }

        /// <summary>
        /// Finds the regions that have no counterpart on the other side. Page numbers in both
        /// arrays are one-based, while the size delegates take zero-based indices and return
        /// (width, height). The first pageCount entries are paired with each other and later
        /// entries are unpaired. When the area is empty, pageCount must not exceed either array's
        /// length.
        /// </summary>
        internal static List<(bool inFirst, int index, int pageIndex, Rect rect)> FindOrphanAreas(
            CompareArea area, Func<int, (int, int)> pageSize1, Func<int, (int, int)> pageSize2,
            int[] leftPageNumbers, int[] rightPageNumbers, int pageCount)
        {
            var orphans = new List<(bool inFirst, int index, int pageIndex, Rect rect)>();
            // A render below one physical pixel is degenerate; such slivers occur where pages
            // differ by a fraction of a point.
            void add(bool inFirst, int index, int pageIndex, Rect rect)
            {
                // The doubled size must reach one whole unit. Example: a width of 0.4 gives 0.8,
                // which truncates to 0 and is dropped, while 0.5 gives 1 and is kept.
                if ((int)(rect.Width * 2) >= 1 && (int)(rect.Height * 2) >= 1)
                {
                    orphans.Add((inFirst, index, pageIndex, rect));
                }
            }

            if (area.IsEmpty)
            {
                // Whole page: the part a differently sized page adds beyond the paired area.
                // With an explicit area neither that part nor the unpaired pages are compared,
                // mirroring text mode.
                for (var i = 0; i < pageCount; i++)
                {
                    var first = leftPageNumbers[i] - 1;
                    var second = rightPageNumbers[i] - 1;
                    var (w1, h1) = pageSize1(first);
                    var (w2, h2) = pageSize2(second);
                    // Example: 600×800 against 595×842 gives w = 595 and h = 800. The first page
                    // keeps the right strip (595,0,5,800), and its bottom strip has zero height
                    // and is dropped. The second page keeps the bottom strip (0,800,595,42), and
                    // its right strip has zero width and is dropped.
                    var w = Math.Min(w1, w2);
                    var h = Math.Min(h1, h2);

                    // The right strip covers the full page height, while the bottom strip spans
                    // only the shared width, so the corner appears just once. Both widths are
                    // never negative because w and h are minimums.
                    add(true, i, first, new Rect(w, 0, w1 - w, h1));
                    add(true, i, first, new Rect(0, h, w, h1 - h));
                    add(false, i, second, new Rect(w, 0, w2 - w, h2));
                    add(false, i, second, new Rect(0, h, w, h2 - h));
                }
            }

            // Pages left over on one side count entirely as orphans: the whole page when no area
            // is set, otherwise that side's area rectangle. The index is the position in the page
            // array.
            for (var i = pageCount; i < leftPageNumbers.Length; i++)
            {
                var size = pageSize1(leftPageNumbers[i] - 1);
                add(true, i, leftPageNumbers[i] - 1, area.IsEmpty ? new Rect(0, 0, size.Item1, size.Item2) : area.Left);
            }
            for (var i = pageCount; i < rightPageNumbers.Length; i++)
            {
                var size = pageSize2(rightPageNumbers[i] - 1);
                add(false, i, rightPageNumbers[i] - 1, area.IsEmpty ? new Rect(0, 0, size.Item1, size.Item2) : area.Right);
            }

            return orphans;
        }

        /// <summary>
        /// In Gray8, 255 is white, and with one byte per pixel the stride equals the width.
        /// </summary>
        private static BitmapSource CreateBlankPage(int width, int height)
        {
            var pixels = new byte[width * height];
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = 255;
            }

            // 8-bit grayscale, not Indexed1: IndexedPixelFormats require a palette and refuse the
            // Create overload without one. It also uses a quarter of the memory of 32bpp BGR32.
            var blank = BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray8, null, pixels, width);
            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // created it.
            blank.Freeze();
            return blank;
        }

        /// <summary>
        /// Each result's vertical marks are its own overlay rects. Its horizontal marks are the
        /// union of all results' rects, deduplicated by Rect value equality but not sorted.
        /// OverlayDiffs must be non-null on every result.
        /// </summary>
        private void FillScrollRects(DiffResult[] diffs)
        {
            HashSet<Rect> regions = new HashSet<Rect>();
            foreach (var diff in diffs)
            {
                diff.VscrollDiff = diff.OverlayDiffs.Select(x => x.Rect).ToList();
                foreach (var region in diff.VscrollDiff)
                {
                    regions.Add(region);
                }
            }

            foreach (var diff in diffs)
            {
                diff.HscrollDiff= regions.ToList();
            }
        }

        /// <summary>
        /// Halves every placement's position and size. Example: (200,400,100,50) becomes
        /// (100,200,50,25). The mask bytes are carried over unchanged.
        /// </summary>
        private DiffResult OverlaysAsDiffResult(IReadOnlyList<OverlayPlacement> overlays)
        {
            var diffResult = new DiffResult();
            // An empty DiffResult holds empty lists, as the scroll marks and adorners read both.
            diffResult.TextDiff = new List<DiffRects>();
            if (!overlays.Any())
            {
                diffResult.OverlayDiffs = new List<OverlayDiff>();
                return diffResult;
            }

            var segments = new List<OverlayDiff>();
            foreach (var placement in overlays)
            {
                var segment = new Rect(placement.X, placement.Y, placement.Width, placement.Height);
                const double k = 0.5;
                // Rect is a struct, so Scale changes only this local copy.
                segment.Scale(k, k);
                segments.Add(new OverlayDiff(
                    segment,
                    placement.OverlayMaskPngBytes));
            }

            diffResult.OverlayDiffs = segments;
            return diffResult;
        }

        /// <summary>
        /// Glyphs are first filtered by each side's compare rectangle and page selection. The table
        /// plan then pairs tables and lists the glyphs to exclude, and only the remaining glyphs
        /// take part in the flow diff. Table changes are added separately in Compare.
        /// </summary>
        private ComparedDocs GetTextDifference(Rect compareRect, Rect compareRectSecond, int[] leftPages, int[] rightPages,
            PageAnalyzerData dataFirst, PageAnalyzerData dataSecond, List<DocumentTable> tables1, List<DocumentTable> tables2)
        {
            List<List<ProtoGlyph>> glyphsList1 = dataFirst.GetFilteredGlyphs(compareRect, leftPages);
            
            List<List<ProtoGlyph>> glyphsList2 = dataSecond.GetFilteredGlyphs(compareRectSecond, rightPages);

            var tablePlan = TableDiffEngine.Build(tables1, tables2, glyphsList1, glyphsList2, leftPages, rightPages);

            var cleanGlyphs1 = ExcludeGlyphs(glyphsList1, tablePlan.ExcludedGlyphs1);
            var cleanGlyphs2 = ExcludeGlyphs(glyphsList2, tablePlan.ExcludedGlyphs2);

            diff_match_patch diff = new diff_match_patch();
            
            // The third argument, false, turns off the line-mode speedup and requests a plain
            // character diff.
            var diffList = diff.diff_main(
                GetGlyphsString(cleanGlyphs1), 
                GetGlyphsString(cleanGlyphs2), 
                false);

            // Semantic cleanup merges short equalities into the edits around them, giving
            // word-like chunks. It is skipped when the list has two or fewer entries.
            if (diffList.Count > 2)
            {
                diff.diff_cleanupSemantic(diffList);
            }
            
            // HighlightChanges marks only DELETE chunks of the first stream it is given. So the
            // second side reuses the same routine with the diff passed through InvertDiffs and the
            // table plan reversed. The unfiltered glyph lists only set how many pages each side
            // returns.
            var comparedDoc1 = Compare(glyphsList1, cleanGlyphs1, cleanGlyphs2, diffList, tablePlan);
            var comparedDoc2 = Compare(glyphsList2, cleanGlyphs2, cleanGlyphs1, TableDiffEngine.InvertDiffs(diffList), tablePlan.Reverse());

            var result = new ComparedDocs(comparedDoc1, comparedDoc2, DocPointsSortMode.InterleavedByPage);
            // True only when no page on either side reports a difference. Two empty page lists
            // count as identical.
            result.IsIdentical = IsIdentical(result.Doc1, result.Doc2);
            // The alignment uses the clean streams and the diff in its original direction, which
            // is what the flow diff saw.
            result.Alignment = AlignmentMapBuilder.Build(cleanGlyphs1, cleanGlyphs2, diffList, tablePlan);
            return result;
        }

        private bool IsIdentical(List<DiffResult> page1, List<DiffResult> page2)
        {
            return page1.All(p => !p.HasDifference()) && page2.All(p => !p.HasDifference());
        }

        private List<DiffResult> Compare(List<List<ProtoGlyph>> glyphsList1, List<List<ProtoGlyph>> flowGlyphs1,
            List<List<ProtoGlyph>> flowGlyphs2, List<Diff> flowDiff, TableDiffEngine.Plan tablePlan)
        {
            // The per-page results come from the flow diff, with the table-cell highlights added
            // to them.
            var glyphDifference = GetGlyphDifference(flowGlyphs1, flowGlyphs2, flowDiff);
            AddTableDifference(tablePlan, glyphDifference);

            // Scroll marks are computed once the table differences are included, so they cover
            // cell changes too.
            var scrollBarRects = GetScrollBarRects(glyphDifference, glyphsList1.Count);
            var result = new List<DiffResult>();
            for (int i = 0; i < glyphsList1.Count; i++)
            {
                var res = new DiffResult()
                {
                    TextDiff = glyphDifference.ByPage(i),
                    VscrollDiff = scrollBarRects.Item1[i],
                    HscrollDiff = scrollBarRects.Item2,
                };
                result.Add(res);
            }

            return result;
        }

        /// <summary>
        /// Each highlight rect gives a vertical mark with X set to 0, deduplicated per page and
        /// sorted by Y. It also gives a horizontal mark with Y set to 0, pooled over all pages,
        /// deduplicated and sorted by X. Example: (120,300,40,12) yields (0,300,40,12) and
        /// (120,0,40,12). Distinct needs exact equality, so rects on one row with different widths
        /// stay separate.
        /// </summary>
        private Tuple<List<List<Rect>>, List<Rect>> GetScrollBarRects(GlyphDifference glyphDifference, int pageCount)
        {
            var result = new List<List<Rect>>();
            List<Rect> hRects = new List<Rect>();
            for (int i = 0; i < pageCount; i++)
            {
                var allRects = new List<Rect>(glyphDifference
                    .ByPage(i)
                    .SelectMany(x => x.Rects));
                var vRects = new List<Rect>();
                var hRects_ = new List<Rect>();
                for (var j = 0; j < allRects.Count; j++)
                {
                    var rect = allRects[j];
                    // Assigning to the struct copy leaves allRects unchanged, which lets the
                    // second loop start from the original rects.
                    rect.X = 0;
                    vRects.Add(rect);
                }

                for (var j = 0; j < allRects.Count; j++)
                {
                    var rect = allRects[j];
                    rect.Y = 0;
                    hRects_.Add(rect);
                }

                vRects = vRects.Distinct().OrderBy(r => r.Y).ToList();
                hRects.AddRange(hRects_);
                result.Add(new List<Rect>(vRects));
            }

            return new Tuple<List<List<Rect>>, List<Rect>>(result, hRects.Distinct().OrderBy(r => r.X).ToList());
        }

        /// <summary>
        /// Selected page numbers are one-based; they are shifted to zero-based and duplicates are
        /// removed. A null or empty selection means every page. The result holds one PageElements
        /// per document page, and unselected pages stay empty, so indices always match page
        /// numbers. Tables are appended to the caller's list.
        /// </summary>
        private async Task<List<PageElements>> ReadSTextDocumentAsync(DocumentContext context,
            List<DocumentTable> tables, int[] selectedPages, CompareProgressCounter counter, CancellationToken cancellationToken)
        {
            const int concurrency = 4;
            using (var tileManager = new TilesManager(
                             context.GetStream(DocumentUsageArea.Original),
                             context.Strategy.DocumentKind))
            {
                var pageCount = tileManager.PageCount;
                var selected = selectedPages == null || selectedPages.Length == 0
                    ? Enumerable.Range(0, pageCount).ToArray()
                    : selectedPages.Select(p => p - 1).Distinct().ToArray();

                // A page number outside 1..PageCount, including 0, throws before any page is
                // loaded.
                if (selected.Any(p => p < 0 || p >= pageCount))
                {
                    throw new ArgumentOutOfRangeException(nameof(selectedPages));
                }

                var result = Enumerable.Range(0, pageCount).Select(
                        i => new PageElements(new List<ProtoGlyph>(), i))
                    .ToList();

                // Each selected page reports twice: once for the (sequential) tile load, once
                // for its text extraction. The stage share is divided over the total, so the
                // bar rises smoothly even while the pages run concurrently.
                var steps = 2 * selected.Length;
                var stepsDone = 0;
                var reported = 0;

                void StepDone()
                {
                    // Multiplying before dividing keeps integer precision. Example: 3 pages give 6
                    // steps, and successive shares are 166, 333, 500, 666, 833 and 1000. Only the
                    // difference from the last reported share is advanced.
                    var share = TEXT_DOCUMENT_STEPS * ++stepsDone / steps;
                    counter.Advance(share - reported);
                    reported = share;
                }

                // Pages load one at a time.
                foreach (var page in selected)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Tile loading is awaited one page at a time, in selection order.
                    await tileManager.LoadPage(page, cancellationToken);
                    StepDone();
                }

                // The per-page extraction runs in batches of up to `concurrency` pages.
                int processorCount = Environment.ProcessorCount;
                // The batch size is clamped to between 1 and 4, and never exceeds the processor
                // count.
                int effectiveConcurrency = Math.Max(1, Math.Min(concurrency, processorCount));

                var offset = 0;
                while (offset < selected.Length)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The last batch may be smaller. Example: 10 pages with a batch size of 4 give
                    // batches of 4, 4 and 2.
                    var count = Math.Min(effectiveConcurrency, selected.Length - offset);
                    var tasks = new Task<ComparisonTextPage>[count];
                    for (var n = 0; n < count; n++)
                    {
                        tasks[n] = tileManager.ReadComparisonPageAsync(selected[offset + n], cancellationToken);
                    }

                    // A batch completes when its slowest page does, and a failure on any page
                    // propagates out of the await.
                    var pages = await Task.WhenAll(tasks);
                    for (var n = 0; n < count; n++)
                    {
                        var page = selected[offset + n];
                        // Results go to the page's own slot, so their order follows the document
                        // even when the selection was given out of order.
                        result[page] = ReadComparisonText(pages[n], page, tables);
                        StepDone();
                    }

                    offset += effectiveConcurrency;
                }

                // Tops the stage up to exactly TEXT_DOCUMENT_STEPS. This also covers an empty
                // document, where StepDone never runs and steps would be zero.
                counter.Advance(TEXT_DOCUMENT_STEPS - reported);

                return result;
            }
        }

        /// <summary>
        /// Converts one packed comparison page — glyph runs plus the grouping index — into the
        /// <see cref="ProtoGlyph"/> streams and table cells the diff engine consumes.
        /// </summary>
        private static PageElements ReadComparisonText(ComparisonTextPage page, int pageIndex,
            List<DocumentTable> tables)
        {
            // Characters holds three ints per run, Cells five per cell and Rectangles four per
            // cell. Integer division ignores a trailing partial entry.
            var runCount = page.Characters.Length / 3;
            var cellCount = page.Cells.Length / 5;

            var glyphs = new List<ProtoGlyph>();
            var contents = Enumerable.Range(0, cellCount)
                .Select(_ => new List<ProtoGlyph>())
                .ToArray();

            for (var run = 0; run < runCount;)
            {
                // The contiguous runs sharing an ordinal and a text object form one glyph.
                var ordinal = page.Characters[run * 3 + 1];
                var textObjectId = page.Characters[run * 3 + 2];

                var end = run + 1;
                // Example: runs with (ordinal, cell) pairs (5,-1), (5,-1), (6,-1) form two glyphs,
                // one from runs 0–1 and one from run 2.
                while (end < runCount
                       && page.Characters[end * 3 + 1] == ordinal
                       && page.Characters[end * 3 + 2] == textObjectId)
                {
                    end++;
                }

                var glyph = ComparisonProtoGlyph.Create(page, run, end - run, pageIndex);
                glyphs.Add(glyph);
                // Every glyph goes into the page stream, and glyphs inside a cell are also added
                // to that cell. Table text is therefore present in both, and the exclusion step
                // later takes it out of the flow diff.
                if (textObjectId >= 0)
                {
                    contents[textObjectId].Add(glyph);
                }

                run = end;
            }

            var cellIndices = Enumerable.Range(0, cellCount).ToList();

            // Cells are grouped into tables by their first int and rows by their second, and cells
            // within a row are ordered by the third. All groups are sorted by key.
            foreach (var table in cellIndices.GroupBy(c => page.Cells[c * 5]).OrderBy(g => g.Key))
            {
                var tableCells = table.ToList();
                var rows = tableCells.GroupBy(c => page.Cells[c * 5 + 1])
                    .OrderBy(g => g.Key)
                    .Select(row => row.OrderBy(c => page.Cells[c * 5 + 2])
                        .Select(c => new TableCellData(
                            contents[c],
                            page.Cells[c * 5 + 2],
                            page.Cells[c * 5 + 3],
                            page.Cells[c * 5 + 4]))
                        .ToList())
                    .ToList();

                // A table's bounds take the minimum of each cell's first two rectangle values and
                // the maximum of its last two, enclosing all its cells.
                tables.Add(new DocumentTable(
                    pageIndex,
                    rows,
                    tableCells.Min(c => page.Rectangles[c * 4]),
                    tableCells.Min(c => page.Rectangles[c * 4 + 1]),
                    tableCells.Max(c => page.Rectangles[c * 4 + 2]),
                    tableCells.Max(c => page.Rectangles[c * 4 + 3]),
                    page.PageWidth,
                    page.PageHeight));
            }

            return new PageElements(glyphs, pageIndex);
        }

        private GlyphDifference GetGlyphDifference(List<List<ProtoGlyph>> glyphs1, 
            List<List<ProtoGlyph>> glyphs2, List<Diff> diffs)
        {
            var result = new GlyphDifference();
            // Builds a lookup for the second side: page number, then glyph text, then the glyphs
            // with that text.
            var candidates = (from glyph in glyphs2.SelectMany(p => p)
                              group glyph by glyph.PageNumber into byPage
                              select new { byPage.Key, ByValue = byPage.GroupBy(glyph => glyph.Str).ToDictionary(gg => gg.Key, gg => gg.ToList()) })
                         .ToDictionary(pageGlyphs => pageGlyphs.Key, pageGlyphs => pageGlyphs.ByValue);

            // A removed glyph is not highlighted when the second document has a glyph with the
            // same text on the same page near the same spot, that is, text that moved in the
            // stream but not on the page.
            HighlightChanges(
                glyphs1.SelectMany((page, index) => page.Select(g => (glyph: g, pageIndex: index))).ToList(),
                diffs, result,
                glyph => candidates.TryGetValue(glyph.PageNumber, out var page)
                         && page.TryGetValue(glyph.Str, out var hits)
                         && hits.Any(other => GlyphsAreSame(glyph, other)));

            return result;
        }

        /// <summary>
        /// Walks text flow diffs and collects highlight rectangles of the DELETE (removed) chunks.
        /// Skips removed chunks that consist of whitespace only or that the following insert
        /// repeats up to whitespace.
        /// </summary>
        /// <param name="glyphs">Glyphs with their page indices, in diff stream order.</param>
        /// <param name="diffs">Character-level diff of the text.</param>
        /// <param name="result">Target accumulator.</param>
        /// <param name="suppress">Optional filter of glyphs that are not highlighted.</param>
        private static void HighlightChanges(List<(ProtoGlyph glyph, int pageIndex)> glyphs, List<Diff> diffs,
            GlyphDifference result, Func<ProtoGlyph, bool> suppress)
        {
            // charCounter is the position in the first stream's text reached by the diffs,
            // advanced by EQUAL and DELETE but not by INSERT. glyphCharCounter is the text offset
            // where glyphs[glyphIndex] starts.
            var charCounter = 0;
            var glyphCharCounter = 0;
            var glyphIndex = 0;
            for (var diffIndex = 0; diffIndex < diffs.Count; diffIndex++)
            {
                var diff = diffs[diffIndex];
                if (diff.operation == Operation.INSERT)
                {
                    continue;
                }

                var diffEndIndex = charCounter + diff.text.Length;

                // A deletion that is immediately followed by an insertion equal to it apart from
                // whitespace is ignored. Example: deleting "a b" and inserting "ab".
                var isIgnoredDiff = diffIndex + 1 < diffs.Count &&
                                    diffs[diffIndex + 1].operation == Operation.INSERT &&
                                    CompareIgnoreWhitespace(diff.text, diffs[diffIndex + 1].text);

                // Only removed text is highlighted; whitespace-only removals are skipped as noise.
                if (diff.operation != Operation.DELETE || String.IsNullOrWhiteSpace(diff.text) || isIgnoredDiff)
                {
                    charCounter = diffEndIndex;
                    continue;
                }

                // Gather every glyph range overlapping this diff chunk, then emit
                // each page's range as connected regions.
                while (glyphIndex < glyphs.Count &&
                       glyphCharCounter + glyphs[glyphIndex].glyph.Str.Length <= charCounter)
                {
                    glyphCharCounter += glyphs[glyphIndex++].glyph.Str.Length;
                }

                var linesToAdd = new Dictionary<int, List<Rect>>();
                while (glyphIndex < glyphs.Count && glyphCharCounter < diffEndIndex)
                {
                    var pair = glyphs[glyphIndex];
                    var glyph = pair.glyph;
                    // Example: the glyph "word" at offset 10, with a chunk covering 12..20, gives
                    // startInGlyph = 2 and size min(2, 8) = 2, so only "rd" is highlighted.
                    var startInGlyph = Math.Max(0, charCounter - glyphCharCounter);
                    var sizeInGlyph = Math.Min(
                        glyph.Str.Length - startInGlyph,
                        diffEndIndex - glyphCharCounter - startInGlyph);

                    if (sizeInGlyph > 0 && !IsWhitespace(glyph, startInGlyph, sizeInGlyph)
                                        && (suppress == null || !suppress(glyph)))
                    {
                        if (!linesToAdd.TryGetValue(pair.pageIndex, out var rects))
                        {
                            linesToAdd.Add(pair.pageIndex, rects = new List<Rect>());
                        }

                        rects.Add(glyph.ComputeDesignRect(startInGlyph, sizeInGlyph));
                    }

                    // The glyph index is not advanced here, so the next chunk starts on this same
                    // glyph.
                    if (glyphCharCounter + glyph.Str.Length > diffEndIndex)
                    {
                        break; // Glyph spans beyond the end of this diff chunk.
                    }

                    glyphCharCounter += glyph.Str.Length;
                    glyphIndex++;
                }

                foreach (var line in linesToAdd)
                {
                    // Rects are collected per page, so a chunk that crosses a page break is split
                    // into regions on each page.
                    AddAsConnectedRegions(result, line.Key, line.Value);
                }

                charCounter = diffEndIndex;
            }
        }

        /// <summary>
        /// Groups glyph rects, in their given order, so that glyphs belonging to one
        /// physical line stay together: it starts a new region when a glyph leaves the line band,
        /// so two adjacent lines stay separate even though their rows overlap slightly.
        /// </summary>
        private static void AddAsConnectedRegions(GlyphDifference result, int page, List<Rect> rects)
        {
            // The band runs from regionTop to regionBottom, and tolerance is the height of the
            // rect that last set the bottom. Example: with a band of 100–112 and tolerance 12, a
            // rect with top 130 is 18 below the band, so it starts a new region.
            var region = new List<Rect>();
            var regionTop = double.NaN;
            var regionBottom = double.NaN;
            var tolerance = 0.0;

            foreach (var rect in rects)
            {
                // The first rect never starts a region, because the region is still empty.
                var startsNewRegion = region.Count > 0
                                      && (rect.Top - regionBottom > tolerance || regionTop - rect.Bottom > tolerance);

                // The band follows the line: glyphs of a discontinuous line (script next to
                // base text) start above the base line, so the band tracks the running top.
                if (startsNewRegion || double.IsNaN(regionTop) || rect.Top < regionTop)
                {
                    regionTop = rect.Top;
                }

                if (startsNewRegion)
                {
                    // The previous region is flushed before the current rect starts a new one.
                    result.Add(page, new DiffRects(region));
                    region = new List<Rect>();
                }

                region.Add(rect);
                if (startsNewRegion || double.IsNaN(regionBottom) || rect.Bottom > regionBottom)
                {
                    regionBottom = rect.Bottom;
                    tolerance = rect.Height;
                }
            }

            if (region.Count > 0)
            {
                result.Add(page, new DiffRects(region));
            }
        }

        /// <summary>
        /// Returns the glyph pages with the excluded glyphs removed.
        /// </summary>
        private static List<List<ProtoGlyph>> ExcludeGlyphs(List<List<ProtoGlyph>> glyphsList,
            HashSet<ProtoGlyph> excluded)
        {
            // With nothing excluded, the input list itself is returned, so callers must not modify
            // the result.
            if (excluded.Count == 0)
            {
                return glyphsList;
            }

            return glyphsList
                .Select(page => page.Where(g => !excluded.Contains(g)).ToList())
                .ToList();
        }

        /// <summary>
        /// Adds table-cell diffs to the glyph difference produced by the table-less stream diff.
        /// </summary>
        private void AddTableDifference(TableDiffEngine.Plan plan, GlyphDifference result)
        {
            // Each matched cell pair is diffed with its own diff and drawn on the first side's
            // page. Every non-whitespace glyph in an unmatched cell group is highlighted whole.
            foreach (var pair in plan.CellPairs)
            {
                AddGlyphStreamDiff(pair.Glyphs1, pair.Diffs, pair.PageIndex1, result);
            }

            foreach (var group in plan.Unmatched1)
            {
                var rects = group.Glyphs
                    .Where(g => !String.IsNullOrWhiteSpace(g.Str))
                    .Select(g => g.ComputeDesignRect(0, g.Str.Length))
                    .ToList();
                if (rects.Count > 0)
                {
                    AddAsConnectedRegions(result, group.PageIndex1, rects);
                }
            }

        }

        /// <summary>
        /// Diffs one glyph stream against another with exactly the machinery of the flow diff,
        /// adding the changes to the given page accumulator.
        /// </summary>
        private void AddGlyphStreamDiff(List<ProtoGlyph> glyphs1, List<Diff> diffs, int pageIndex,
            GlyphDifference result)
        {
            // No suppression filter is passed, so every changed cell glyph is highlighted.
            HighlightChanges(
                glyphs1.Select(g => (glyph: g, pageIndex: pageIndex)).ToList(),
                diffs, result, null);
        }

        /// <summary>
        /// Returns true when the glyphs of the range contain whitespace only.
        /// </summary>
        private static bool IsWhitespace(ProtoGlyph glyph, int startIndex, int length)
        {
            // A zero-length range counts as whitespace, and callers only pass positive sizes.
            for (var i = 0; i < length; i++)
            {
                if (!Char.IsWhiteSpace(glyph.Str[startIndex + i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Two glyphs count as the same when they are on the same page and have the same text, with
        /// start points within 8 units on each axis separately. Example: (100,200) and (107,195)
        /// match, while (100,200) and (109,200) do not.
        /// </summary>
        private static bool GlyphsAreSame(ProtoGlyph a, ProtoGlyph b)
        {
            if (a.PageNumber != b.PageNumber)
            {
                return false;
            }

            if (a.Str != b.Str)
            {
                return false;
            }
            const double delta = 8;
            if (Math.Abs(a.StartPoint.X - b.StartPoint.X) > delta)
            {
                return false;
            }

            if (Math.Abs(a.StartPoint.Y - b.StartPoint.Y) > delta)
            {
                return false;
            }

            return true;
        }

        private string GetGlyphsString(List<List<ProtoGlyph>> glyphs)
        {
            var builder = new StringBuilder();
            // The concatenation follows the same page-then-glyph order as the list handed to
            // HighlightChanges, so diff offsets line up with glyph offsets.
            foreach (var glyph in glyphs.SelectMany(x => x))
            {
                builder.Append(glyph.Str);
            }

            return builder.ToString();
        }

        private const int OVERLAY_RENDER_SCALE = 2;
        private const int MAX_PARALLEL_PAGE_COMPARES = 2;

        /// <summary>
        /// Size of the text stage in progress steps. It is load independent: every page
        /// reports a fixed share of this total, so the same document yields the same
        /// progress sequence in every build and on every machine. Do not derive the
        /// total from the extracted glyphs.
        /// </summary>
        private const int TEXT_DOCUMENT_STEPS = 1000;

        /// <summary>
        /// Example: "a b\n" and "ab" compare equal. Null strings throw.
        /// </summary>
        private static bool CompareIgnoreWhitespace(string str1, string str2)
        {
            var filtered1 = str1.Where(c => !Char.IsWhiteSpace(c));
            var filtered2 = str2.Where(c => !Char.IsWhiteSpace(c));
            return filtered1.SequenceEqual(filtered2);
        }
    }
}
