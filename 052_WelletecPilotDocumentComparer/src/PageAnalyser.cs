/*
 * Compares the first pageCount pages of two XPS documents and returns per-page difference
 * rectangles for each side. Each document is first read into one PageElements per page, holding
 * its glyphs and paths. Then each side's geometry is simplified against the other's, and each side
 * is compared with the other: text by diffing glyph strings, geometry with a tolerance. The steps
 * must run in that order, because each comparison consumes both simplified geometry lists and both
 * page lists. The two result lists are wrapped in ComparedDocs together with flags for near-total
 * difference and for identity.
 */
using DiffMatchPatch;
using Welletec.Pilot.XpsRender.DiffHighlightTool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps.Packaging;

namespace Welletec.Pilot.DocumentComparer
{
    public class PageAnalyser : IPageAnalyser
    {
        /// <summary>
        /// Считывать геометрию из flowcontent
        /// </summary>
        public bool IsTextMode { get; set; }

        /// <summary>
        /// Последовательное сравнение для отладки
        /// </summary>
        internal ComparedDocs GetDifferenceSequentiel(XpsDocument doc1, XpsDocument doc2, int pageCount)
        {
            // Rect.Empty as the area means whole pages are read and compared rather than a clipped
            // region.
            return GetDifferenceSequentiel(doc1, doc2, pageCount, Rect.Empty);
        }

        /// <summary>
        /// Runs the whole pipeline on one dedicated STA thread and blocks on Join, so the captured
        /// comparedDocs is reassigned inside the lambda before it is returned.
        /// </summary>
        internal ComparedDocs GetDifferenceSequentiel(XpsDocument doc1, XpsDocument doc2, int pageCount, Rect compareRect)
        {
            var comparedDocs = new ComparedDocs(new List<DiffResult>(), new List<DiffResult>());
            var thr = new System.Threading.Thread(() =>
            {
                var pageElements1 = ReadDocumnet(doc1, pageCount, compareRect);
                var pageElements2 = ReadDocumnet(doc2, pageCount, compareRect);
                var diff1 = GetSimplifiedGeometryForComparision(pageElements1, pageElements2, compareRect);
                var diff2 = GetSimplifiedGeometryForComparision(pageElements2, pageElements1, compareRect);
                var result = Compare(pageElements1, pageElements2, diff1, diff2);
                var result2 = Compare(pageElements2, pageElements1, diff2, diff1);
                comparedDocs = new ComparedDocs(result, result2);
                // The documents count as completely different when either side alone passes the 90
                // % threshold.
                comparedDocs.IsCompletlyDifferent = IsCompletelyDifferent(pageElements1, result) || IsCompletelyDifferent(pageElements2, result2);
                comparedDocs.IsIdentical = IsIdentical(comparedDocs.Doc1, comparedDocs.Doc2);
                return;
            })
            { Name = GetType().Name };
            // WPF visuals such as FixedPage must be used on an STA thread, so the reading thread
            // is switched to STA before it starts.
            thr.SetApartmentState(System.Threading.ApartmentState.STA);
            thr.Start();
            thr.Join();
            return comparedDocs;
        }

        /// <summary>
        /// Reads the two documents concurrently on two background STA threads, then runs the
        /// geometry simplification and the comparison as pairs of thread-pool tasks.
        /// </summary>
        public ComparedDocs GetDifferenceParallel(XpsDocument doc1, XpsDocument doc2, int pageCount, Rect compareRect)
        {
            var pageElements1 = new List<PageElements>();
            var pageElements2 = new List<PageElements>();
            var th1 = new System.Threading.Thread(() =>
            {
                pageElements1 = ReadDocumnet(doc1, pageCount, compareRect);
            })
            { IsBackground = true, Name = GetType().Name };
            var th2 = new System.Threading.Thread(() =>
            {
                pageElements2 = ReadDocumnet(doc2, pageCount, compareRect);
            })
            { IsBackground = true, Name = GetType().Name };

            th1.SetApartmentState(System.Threading.ApartmentState.STA);
            th2.SetApartmentState(System.Threading.ApartmentState.STA);
            th1.Start();
            th2.Start();
            // Both readers must finish before comparison starts, so each page list is complete.
            th1.Join();
            th2.Join();
            // Both simplification directions are independent and run concurrently, each pairing
            // page i of one side with page i of the other.
            var diffTask01 = Task<List<HashSet<ProtoGeometryEx>>>.Factory.StartNew(() =>
            {
                return GetSimplifiedGeometryForComparision(pageElements1, pageElements2, compareRect);
            });

            var diffTask02 = Task<List<HashSet<ProtoGeometryEx>>>.Factory.StartNew(() =>
            {
                return GetSimplifiedGeometryForComparision(pageElements2, pageElements1, compareRect);
            });

            // Waits at most 120000 ms, but the following tasks read Result, which blocks until
            // these tasks complete whether or not the wait timed out.
            Task.WaitAll(new[] { diffTask01, diffTask02 }, 120000);

            // Each Compare call takes its own side's simplified geometry first and the opposite
            // side's second, so the arguments are swapped between the two tasks.
            var diffTask03 = Task<List<DiffResult>>.Factory.StartNew(() =>
            {
                return Compare(pageElements1, pageElements2, diffTask01.Result, diffTask02.Result);
            });

            var diffTask04 = Task<List<DiffResult>>.Factory.StartNew(() =>
            {
                return Compare(pageElements2, pageElements1, diffTask02.Result, diffTask01.Result);
            });

            Task.WaitAll(new[] { diffTask03, diffTask04 }, 120000);

            // Doc1 holds rectangles computed against the first document's glyphs, and Doc2 holds
            // those computed against the second document's glyphs.
            var comparedDocs = new ComparedDocs(diffTask03.Result, diffTask04.Result);
            comparedDocs.IsCompletlyDifferent = IsCompletelyDifferent(pageElements1, comparedDocs.Doc1) || IsCompletelyDifferent(pageElements2, comparedDocs.Doc2);
            comparedDocs.IsIdentical = IsIdentical(comparedDocs.Doc1, comparedDocs.Doc2);
            return comparedDocs;
        }

        /// <summary>
        /// Returns true only when every result on both sides has no text rectangles and either no
        /// geometry group (text mode) or an empty one; empty result lists count as identical.
        /// </summary>
        private bool IsIdentical(List<DiffResult> page1, List<DiffResult> page2)
        {
            if(page1.All(p=>(p.GeometryDiff == null || p.GeometryDiff.Children.Count == 0) && p.TextDiff.Count == 0))
            {
                if (page2.All(p => (p.GeometryDiff == null || p.GeometryDiff.Children.Count == 0) && p.TextDiff.Count == 0))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Builds one simplified geometry set per page of doc1 against the same page index of doc2,
        /// and any exception produces an empty set so the list stays aligned with the page indexes.
        /// </summary>
        private List<HashSet<ProtoGeometryEx>> GetSimplifiedGeometryForComparision(List<PageElements> doc1, List<PageElements> doc2, Rect compareRect)
        {
            var geometryDiffList = new List<HashSet<ProtoGeometryEx>>();
            for (int i = 0; i < doc1.Count; i++)
            {
                try
                {
                    var geom1 = doc1[i].Geometry;
                    var geom2 = doc2[i].Geometry;
                    // Without an area the whole page geometry is simplified; otherwise only the
                    // part relevant to compareRect is.
                    if (compareRect == Rect.Empty)
                    {
                        geometryDiffList.Add(Utils.GetSimplifyGeometry(geom1, geom2));
                    }
                    else
                    {
                        geometryDiffList.Add(Utils.GetSimplifyGeometryForRect(geom1, geom2, compareRect));
                    }
                }
                catch
                {
                    geometryDiffList.Add(new HashSet<ProtoGeometryEx>());
                }
            }
            return geometryDiffList;
        }

        /// <summary>
        /// Produces one DiffResult per page of the first argument, merging text rectangles,
        /// optional geometry differences and scroll-bar marker rectangles.
        /// </summary>
        private List<DiffResult> Compare(List<PageElements> pageElements1, List<PageElements> pageElements2, List<HashSet<ProtoGeometryEx>> simpleGeometry1, List<HashSet<ProtoGeometryEx>> simpleGeometry2)
        {

            int textDiffLength = 0;
            // Text mode diffs all pages as one glyph stream so that text moving across page breaks
            // still matches, while the default mode diffs each page separately; both add deleted
            // character counts into textDiffLength.
            var glyphsDiff = IsTextMode ? CompareGlyphsDocByDoc(pageElements1, pageElements2, ref textDiffLength) : CompareGlyphsPageByPage(pageElements1, pageElements2, ref textDiffLength);
            // Geometry is not compared in text mode, which leaves GeometryDiff null on every
            // result.
            var geometryDiff = IsTextMode ? null : CompareGeometryWithTolerance(simpleGeometry1, simpleGeometry2);
            // Item1 holds a vertical marker list per page, and Item2 holds a single horizontal
            // list shared by all pages.
            var scrolledDiff = GetScrollBarRects(glyphsDiff, geometryDiff);
            var results = new List<DiffResult>();
            for (int i = 0; i < pageElements1.Count; i++)
            {
                // Every page gets the same document-wide TextDiffLength and the same horizontal
                // list, but its own vertical list.
                var diff = new DiffResult() { TextDiff = glyphsDiff[i], TextDiffLength = textDiffLength, HscrollDiff = scrolledDiff.Item2, VscrollDiff = scrolledDiff.Item1[i] };
                if (geometryDiff != null)
                {
                    diff.GeometryDiff = geometryDiff[i];
                }
                results.Add(diff);
            }
            return results;
        }

        /// <summary>
        /// Найти координаты полос прокрутки
        /// </summary>
        private Tuple<List<List<Rect>>, List<Rect>> GetScrollBarRects(List<List<Rect>> rects, List<GeometryGroup> geometries)
        {
            // rects.Capacity only sizes the new list; the loop below adds one entry per page.
            var vertScrollList = new List<List<Rect>>(rects.Capacity);
            var horzScroleList = new List<Rect>();
            for (int i = 0; i < rects.Count; i++)
            {
                // Starts from the page's text-difference rectangles and adds the bounds of each
                // differing geometry child when geometry was compared.
                var union = new List<Rect>(rects[i]);
                if (geometries != null)
                {
                    union.AddRange(geometries[i].Children.Select(g => new Rect(g.Bounds.Size) { Location = g.Bounds.Location }).ToList());
                }
                var listY = new List<Rect>(union);
                var listX = new List<Rect>(union);
                // Rect is a value type, so the changed copy has to be written back; removing and
                // reinserting at the same index does that. For example (120,300,40,10) becomes
                // (0,300,40,10) here and (120,0,40,10) in listX.
                for (int j = 0; j < listY.Count; j++)
                {
                    var r = listY[j];
                    r.X = 0;
                    listY.RemoveAt(j);
                    listY.Insert(j, r);
                }
                for (int j = 0; j < listX.Count; j++)
                {
                    var r = listX[j];
                    r.Y = 0;
                    listX.RemoveAt(j);
                    listX.Insert(j, r);
                }
                // After X is zeroed, rectangles on the same rows with the same size collapse, and
                // sorting by Y orders the vertical markers top to bottom.
                listY = listY.Distinct().OrderBy(r => r.Y).ToList();
                // Horizontal markers from every page are pooled, then deduplicated and sorted by X
                // once at the end.
                horzScroleList.AddRange(listX);
                vertScrollList.Add(new List<Rect>(listY));
            }
            return new Tuple<List<List<Rect>>, List<Rect>>(vertScrollList, horzScroleList.Distinct().OrderBy(r => r.X).ToList());
        }

        /// <summary>
        /// Compares the size of the differences with the size of the document: paths plus glyph
        /// characters across all pages, against differing geometry children plus deleted
        /// characters. For example, 100 paths and 900 characters give 1000, so more than 900
        /// differing units returns true.
        /// </summary>
        private bool IsCompletelyDifferent(List<PageElements> pageElements, List<DiffResult> diff)
        {
            var docSize = 0;
            foreach (var doc in pageElements)
            {
                docSize += doc.Geometry.Count;
                docSize += doc.ProtoGlyphs.Sum(g => g.Str.Length);
            }
            var diffSize = diff.Where(d => d.GeometryDiff != null).Sum(d => d.GeometryDiff.Children.Count);
            // TextDiffLength is the same total on every result, so it is taken from the first
            // result only, and an empty list adds nothing.
            if(diff.Count > 0)
            {
                diffSize += diff.First().TextDiffLength;
            }
           
            return docSize*0.9 < diffSize;
        }

        /// <summary>
        /// Compare geometry with tolerance
        /// </summary>
        private List<GeometryGroup> CompareGeometryWithTolerance(List<HashSet<ProtoGeometryEx>> doc1, List<HashSet<ProtoGeometryEx>> doc2)
        {
            var geometryDiff = new List<GeometryGroup>();
            // Produces one group per page, and a failing page yields an empty group so that
            // indexes stay aligned.
            for (int i = 0; i < doc1.Count; i++)
            {
                try
                {
                    geometryDiff.Add(Utils.GetDiffWithTolerance(doc1[i], doc2[i]));
                }
                catch
                {
                    var gg = new GeometryGroup();
                    // Freezing lets the group be read from threads other than the task thread that
                    // built it.
                    gg.Freeze();
                    geometryDiff.Add(gg);
                }
            }
            return geometryDiff;
        }

        /// <summary>
        /// Reads pageCount pages, adding exactly one PageElements per index; any exception on a
        /// page adds an empty PageElements for that index.
        /// </summary>
        private List<PageElements> ReadDocumnet(XpsDocument doc, int pageCount, Rect compareRect)
        {
            var docPagesElements = new List<PageElements>();
            var documentPaginator = doc.GetFixedDocumentSequence().DocumentPaginator;
            for (int i = 0; i < pageCount; i++)
            {
                try
                {
                    using (var page = documentPaginator.GetPage(i))
                    {
                        // The area limits only the glyphs that are collected; paths always come
                        // from the full page.
                        var pgGlyphs = compareRect == Rect.Empty ? Utils.GetPageGlyphs(page, i) : Utils.GetPageGlyphsForArea(page, i, compareRect);
                        var pgPaths = Utils.GetPagePaths(page);
                        docPagesElements.Add(new PageElements(pgGlyphs, pgPaths,i));
                        var pg = page.Visual as FixedPage;
                        pg?.UpdateLayout();
                    }
                }
                catch (Exception)
                {
                    docPagesElements.Add(new PageElements( i));
                }
            }
            return docPagesElements;
        }

        /// <summary>
        /// Concatenates the glyphs of all pages in page order and diffs them once; the rectangles
        /// are then split back into one list per page of docLeft.
        /// </summary>
        internal List<List<Rect>> CompareGlyphsDocByDoc(List<PageElements> docLeft, List<PageElements> docRight, ref int textDiffLength)
        {
            var leftGlyphs = new List<ProtoGlyph>();
            foreach (var page in docLeft)
            {
                leftGlyphs.AddRange(page.ProtoGlyphs);
            }
            var rightGlyphs = new List<ProtoGlyph>();
            foreach (var page in docRight)
            {
                rightGlyphs.AddRange(page.ProtoGlyphs);
            }
            return GetGlyphDifference(leftGlyphs, rightGlyphs, ref textDiffLength, docLeft.Count);
        }

        /// <summary>
        /// Diffs page i against page i, and a failing page gets an empty rectangle list;
        /// textDiffLength keeps growing across pages.
        /// </summary>
        internal List<List<Rect>> CompareGlyphsPageByPage(List<PageElements> docLeft, List<PageElements> docRight, ref int textDiffLength)
        {
            var diff = new List<List<Rect>>();
            for (var i = 0; i < docLeft.Count; i++)
            {
                try
                {
                    var res = GetGlyphDifferencePageByPage(docLeft[i].ProtoGlyphs, docRight[i].ProtoGlyphs, ref textDiffLength);
                    diff.Add(res);
                }
                catch (Exception)
                {
                    diff.Add(new List<Rect>());
                }
            }
            return diff;
        }

        #region diffrence

        /// <summary>
        /// Diffs the page's glyph strings, turns the diffs into patches, then finds where each
        /// patch's deletions lie in the left string and converts those character ranges into
        /// rectangles on glyphs1.
        /// </summary>
        private List<Rect> GetGlyphDifferencePageByPage(List<ProtoGlyph> glyphs1, List<ProtoGlyph> glyphs2, ref int textDiffLength)
        {
            var result = new List<Rect>();
            var left = GetGlyphsString(glyphs1);
            var right = GetGlyphsString(glyphs2);
            var dmp = new DiffMatchPatch();
            var glyphsDiffs = dmp.DiffMain(left, right, true);
            // Semantic cleanup runs only when there are more than two diffs; with two or fewer the
            // raw diff is kept.
            if (glyphsDiffs.Count > 2)
            {
                dmp.DiffCleanupSemantic(glyphsDiffs);
            }
            var patches = dmp.PatchMake(left, right, glyphsDiffs);
            // StartIndex and EndIndex must be set before ComputeDiffRect maps character offsets
            // back to glyphs.
            CalcIndexes(glyphs1);
            var delta = 0;
            var offset = 0;
            foreach (var patch in patches)
            {
                // Start2 is a position in the right string; adding the deleted lengths already
                // found on this page shifts it toward the left string, where that deleted text is
                // still present.
                var starLoc2 = patch.Start2 + offset;
                // This rebuilds the patch's left-side text from its equalities and deletions,
                // which is what gets searched for in the left string.
                var a = dmp.DiffText1(patch.Diffs);
                var diff = CalcOffsets(a, dmp, left, starLoc2, patch, ref delta);
                if (diff.Any())
                {
                    foreach (var t in diff)
                    {
                        var res = Utils.ComputeDiffRect(glyphs1, t.Item1, t.Item2);
                        result.AddRange(res);
                        // Only deleted left-side characters are counted, so insertions never raise
                        // textDiffLength.
                        textDiffLength = textDiffLength + (t.Item2 - t.Item1);
                        offset += t.Item2 - t.Item1;
                    }
                }
            }
           
            return result;
        }

        private List<List<Rect>> GetGlyphDifference(List<ProtoGlyph> glyphs1, List<ProtoGlyph> glyphs2, ref int textDiffLength, int count)
        {
            // Creates one empty list per page up front, so pages without differences still get an
            // entry.
            var result = new List<List<Rect>>(count);
            for (var i = 0; i < count; i++)
            {
                result.Add(new List<Rect>());
            }
            var left = GetGlyphsString(glyphs1);
            var right = GetGlyphsString(glyphs2);
            var dmp = new DiffMatchPatch();
            var glyphsDiffs = dmp.DiffMain(left, right, true);
            if (glyphsDiffs.Count > 2)
            {
                dmp.DiffCleanupSemantic(glyphsDiffs);
            }
            var patches = dmp.PatchMake(left, right, glyphsDiffs);
            CalcIndexes(glyphs1);
            var delta = 0;
            foreach (var patch in patches)
            {
                // textDiffLength starts at zero here and accumulates deleted lengths, so it plays
                // the role of the per-page offset.
                var starLoc2 = patch.Start2 + textDiffLength;
                var a = dmp.DiffText1(patch.Diffs);
                var diff = CalcOffsets(a, dmp, left, starLoc2, patch, ref delta);
                if (diff.Any())
                {
                    foreach (var t in diff)
                    {
                        // This overload returns rectangles keyed by page index, and each page's
                        // rectangles go into that page's list.
                        var res = Utils.ComputeDiffRect(glyphs1, count, t.Item1, t.Item2);
                        foreach (int key in res.Keys)
                        {
                            result[key].AddRange(res[key]);
                        }
                        textDiffLength = textDiffLength + (t.Item2 - t.Item1);
                    }
                }
            }
          
            return result;
        }

        /// <summary>
        /// Locates the patch's left text in the left string near expectedLoc using fuzzy matching,
        /// then returns [start, end) ranges in the left string for each deletion in the patch.
        /// </summary>
        private static List<Tuple<int, int>> CalcOffsets(string text1, DiffMatchPatch dmp, string unionString1, int expectedLoc, Patch patch, ref int delta)
        {

            var result = new List<Tuple<int, int>>();
            int endLoc;
            var expectedEnd = -1;
            // match_main cannot search patterns longer than MatchMaxBits, so long texts are
            // located by their head and their tail separately.
            if (text1.Length > dmp.MatchMaxBits)
            {
                endLoc = dmp.match_main(unionString1, text1.Substring(0, dmp.MatchMaxBits), expectedLoc);
                if (endLoc != -1)
                {
                    // The tail is searched where it would start if the head match were exact; a
                    // missing tail, or a tail at or before the head, rejects the match.
                    expectedEnd = dmp.match_main(unionString1, text1.Substring(text1.Length - dmp.MatchMaxBits), expectedLoc + text1.Length - dmp.MatchMaxBits);
                    if (expectedEnd == -1 || endLoc >= expectedEnd)
                    {
                        // Can't find valid trailing context; start over.
                        endLoc = -1;
                    }
                }
            }
            else
            {
                endLoc = dmp.match_main(unionString1, text1, expectedLoc);
            }
            // When no location is found, delta is adjusted by the patch's length change and no
            // ranges are returned.
            if (endLoc == -1)
            {
                // Could not find endPoint in text2
                delta -= patch.Length2 - patch.Length1;
                return result;
            }
            else
            {
                // Found endPoint, de-facto patch location.
                delta = endLoc - expectedLoc;
                string text2;
                if (expectedEnd == -1)
                {
                    // JavaSubstring takes a start index and an end index, not a length, and the
                    // end is clamped to the string length.
                    text2 = unionString1.JavaSubstring(endLoc, Math.Min(endLoc + text1.Length, unionString1.Length));
                }
                else
                {
                    // With head and tail both matched, the candidate runs from the head match to
                    // the end of the tail match.
                    text2 = unionString1.JavaSubstring(endLoc, Math.Min(expectedEnd + dmp.MatchMaxBits, unionString1.Length));
                }

                // Only deletions produce ranges, so an insertion-only patch returns nothing.
                var deleteList = patch.Diffs.Where(p => p.Operation == Operation.Delete).ToList();
                if (!deleteList.Any())
                {
                    return result;
                }

                // On an exact match, each deletion is found by searching its text together with
                // its neighbouring equalities. For example, with Equal "ab", Delete "cd", Equal
                // "ef" and endLoc 40, "abcdef" is found at 0, which gives the range 42 to 44.
                if (text1 == text2)
                {
                    foreach (var delete in deleteList)
                    {
                        //Find Patch index
                        var patchIndex = patch.Diffs.FindIndex(d => d.Equals(delete));
                        Diff equalLeft = null;
                        Diff equalRight = null;
                        // Walks backwards to the nearest equality for left context; the next loop
                        // walks forwards for right context.
                        for (int i = patchIndex; i >= 0; i--)
                        {
                            if (patch.Diffs[i].Operation == Operation.Equal)
                            {
                                equalLeft = patch.Diffs[i];
                                break;
                            }
                        }
                        for (int i = patchIndex; i < patch.Diffs.Count; i++)
                        {
                            var d = patch.Diffs[i];
                            if (d.Operation == Operation.Equal)
                            {
                                equalRight = d;
                                break;
                            }
                        }
                        var forSearch = delete.Text;
                        if (equalLeft != null)
                            forSearch = equalLeft.Text + forSearch;
                        if (equalRight != null)
                            forSearch = forSearch + equalRight.Text;
                        var start = text1.IndexOf(forSearch, StringComparison.Ordinal) + endLoc;
                        if (equalLeft != null)
                            start += equalLeft.Text.Length;
                        var end = start + delete.Text.Length;
                        result.Add(new Tuple<int, int>(start, end));
                    }
                }
                else
                {
                    // Diff text1, text2, false
                    var result2 = dmp.DiffMain(text1, text2, false);
                    // For long texts, the match is rejected when the edit distance per character
                    // exceeds PatchDeleteThreshold.
                    if (text1.Length > dmp.MatchMaxBits && dmp.diff_levenshtein(result2) / (float)text1.Length > dmp.PatchDeleteThreshold)
                    {
                        // The end points match, but the content is unacceptably bad.
                        return result;
                    }
                    dmp.diff_cleanupSemanticLossless(result2);
                    // index1 walks positions in text1, and diff_xIndex maps each one to the
                    // matching position in the text actually found at endLoc.
                    var index1 = 0;
                    foreach (var d in patch.Diffs)
                    {
                        if (d.Operation != Operation.Equal)
                        {
                            var index2 = dmp.diff_xIndex(result2, index1);
                            switch (d.Operation)
                            {
                                case Operation.Delete:
                                    var start = endLoc + index2;
                                    // The end is the mapped position of the deletion's last
                                    // character plus one, so the range covers what the deletion
                                    // became in the found text.
                                    var end = start + dmp.diff_xIndex(result2, index1 + d.Text.Length) - index2;
                                    result.Add(new Tuple<int, int>(start, end));
                                    break;
                            }
                        }
                        // Insertions have no characters in text1, so they do not advance index1.
                        if (d.Operation != Operation.Insert)
                        {
                            index1 += d.Text.Length;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Assigns each glyph an inclusive character range in the concatenated string. For example,
        /// "ab" then "c" get 0–1 and 2–2; an empty string gets EndIndex one less than StartIndex
        /// and the next glyph starts at the same index.
        /// </summary>
        private void CalcIndexes(List<ProtoGlyph> glyphs)
        {
            var i = 0;
            foreach (var glyph in glyphs)
            {
                glyph.StartIndex = i;
                glyph.EndIndex = i + glyph.Str.Length - 1;
                i = glyph.EndIndex + 1;
            }
        }

        /// <summary>
        /// Concatenates the glyphs in list order, which is the same order CalcIndexes uses, so the
        /// indexes line up with this string.
        /// </summary>
        private string GetGlyphsString(List<ProtoGlyph> glyphs)
        {
            var sb = new StringBuilder();
            foreach (var glyph in glyphs)
            {
                sb.Append(glyph.Str);
            }
            return sb.ToString();
        }
        #endregion
    }
}
