/*
 * Finds the tables two documents have in common and turns them into cell-by-cell text differences,
 * so that table glyphs can be kept out of a plain text comparison. Build projects each document's
 * tables onto its filtered page glyphs and joins fragments that continue across consecutive pages.
 * It then aligns tables, rows within each table pair and cells within each row pair, using an
 * order-preserving similarity alignment. A SimilarityBudget caps diff work, and a table pair is
 * dropped when its cell diffs cost more than twice a plain diff of its row text. The resulting
 * Plan lists excluded glyphs, differing cell pairs and unmatched cells; unmatched cells whose text
 * sits at the same spot outside tables in the other document are handed back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.DocumentComparer.DataStructures;
using DiffMatchPatch;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// Compares two documents as collections of tables: tables are aligned with each other, rows inside
    /// the tables are aligned, and cells inside the rows are aligned.
    /// </summary>
    internal class TableDiffEngine
    {
        // Minimal similarity between tables of the compared documents, below which the tables are considered different.
        private const double TABLE_MATCH_THRESHOLD = 0.3;
        // Minimal similarity between rows of the compared tables.
        private const double ROW_MATCH_THRESHOLD = 0.5;
        // Minimal similarity between cells of the compared rows.
        private const double CELL_MATCH_THRESHOLD = 0.5;
        // The alignment (LCS) is built for tables with a limited number of rows and cells;
        // larger tables are compared without table-level diff.
        private const long MAX_ALIGN_PAIRS = 400000;
        /// <summary>
        /// Per-column text sample size used by ColumnTexts. A whole cell is appended while the
        /// sample is shorter than this, so a sample can end up somewhat longer.
        /// </summary>
        private const int COLUMN_SAMPLE_CHARS = 1000;
        /// <summary>
        /// Starting work allowance of each SimilarityBudget, counted as the product of the
        /// unmatched middle lengths of two compared strings.
        /// </summary>
        private const long MAX_SIMILARITY_WORK = 120000000;
        /// <summary>
        /// A table pair is rejected when its cell-level changed characters exceed this factor times
        /// the changed characters of a plain diff over the same aligned rows.
        /// </summary>
        private const double STRUCTURAL_COST_MARGIN = 2.0;
        /// <summary>
        /// Amount by which an unmatched cell's bounds are grown on every side before looking for
        /// the same text among the other document's non-table glyphs.
        /// </summary>
        private const double CELL_ELSEWHERE_TOLERANCE = 5;

        /// <summary>
        /// Result of the table comparison, seen from document 1 towards document 2; Reverse gives
        /// the view from the other side.
        /// </summary>
        public class Plan
        {
            /// <summary>
            /// The glyph sets compare by reference, so two glyph objects with the same text are
            /// still tracked separately.
            /// </summary>
            public Plan() : this(new HashSet<ProtoGlyph>(ReferenceComparer<ProtoGlyph>.Instance),
                                 new HashSet<ProtoGlyph>(ReferenceComparer<ProtoGlyph>.Instance),
                                 new List<CellPair>(),
                                 new List<GlyphGroup>(),
                                 new List<GlyphGroup>())
            {
            }

            /// <summary>
            /// Lets Reverse hand existing collections to a new Plan without copying them.
            /// </summary>
            private Plan(HashSet<ProtoGlyph> excluded1,
                         HashSet<ProtoGlyph> excluded2,
                         List<CellPair> cellPairs,
                         List<GlyphGroup> unmatched1,
                         List<GlyphGroup> unmatched2)
            {
                ExcludedGlyphs1 = excluded1;
                ExcludedGlyphs2 = excluded2;
                CellPairs = cellPairs;
                Unmatched1 = unmatched1;
                Unmatched2 = unmatched2;
            }

            // Glyphs of the first document that belong to a table and are compared using table diff
            public HashSet<ProtoGlyph> ExcludedGlyphs1 { get; }
            // Glyphs of the second document that belong to a table and are compared using table diff
            public HashSet<ProtoGlyph> ExcludedGlyphs2 { get; }
            // Pairs of corresponding cells and the diffs between them
            public List<CellPair> CellPairs { get; }
            // Cells of the first document without a corresponding cell in the second one
            public List<GlyphGroup> Unmatched1 { get; }
            // Cells of the second document without a corresponding cell in the first one
            public List<GlyphGroup> Unmatched2 { get; }

            /// <summary>
            /// Swaps the two sides. The excluded sets and unmatched lists are passed as the same
            /// instances, and only the cell pairs are rebuilt with their page indexes swapped and
            /// their diffs inverted.
            /// </summary>
            public Plan Reverse()
            {
                return new Plan(ExcludedGlyphs2,
                                ExcludedGlyphs1,
                                CellPairs.Select(p => new CellPair(p.Glyphs2, p.Glyphs1, p.PageIndex2, p.PageIndex1, InvertDiffs(p.Diffs))).ToList(),
                                Unmatched2,
                                Unmatched1);
            }
        }

        /// <summary>
        /// Two aligned cells whose text differs beyond whitespace, with their glyphs, page
        /// positions and the diff turning cell 1 text into cell 2 text.
        /// </summary>
        public class CellPair
        {
            public CellPair(List<ProtoGlyph> glyphs1,
                            List<ProtoGlyph> glyphs2,
                            int pageIndex1,
                            int pageIndex2,
                            List<Diff> diffs)
            {
                Glyphs1 = glyphs1;
                Glyphs2 = glyphs2;
                PageIndex1 = pageIndex1;
                PageIndex2 = pageIndex2;
                Diffs = diffs;
            }

            public List<ProtoGlyph> Glyphs1 { get; }
            public List<ProtoGlyph> Glyphs2 { get; }
            public int PageIndex1 { get; }
            public int PageIndex2 { get; }
            public List<Diff> Diffs { get; }
        }

        /// <summary>
        /// Glyphs of one cell that found no partner. PageIndex1 is the cell's page position in its
        /// own document, and ReleaseCellsFoundOutsideTables uses it to index the other document's
        /// page list.
        /// </summary>
        public class GlyphGroup
        {
            public GlyphGroup(List<ProtoGlyph> glyphs, int pageIndex1)
            {
                Glyphs = glyphs;
                PageIndex1 = pageIndex1;
            }

            public List<ProtoGlyph> Glyphs { get; }
            public int PageIndex1 { get; }
        }

        /// <summary>
        /// Rewrites a diff so that it turns the second text into the first. EQUAL entries are
        /// copied; in each run of non-EQUAL entries, former INSERTs become DELETEs and come first,
        /// then former DELETEs become INSERTs. Example: [EQUAL "a", DELETE "b", INSERT "c", EQUAL
        /// "d"] gives [EQUAL "a", DELETE "c", INSERT "b", EQUAL "d"].
        /// </summary>
        public static List<Diff> InvertDiffs(List<Diff> source)
        {
            var result = new List<Diff>();
            var i = 0;
            while (i < source.Count)
            {
                if (source[i].operation == Operation.EQUAL)
                {
                    result.Add(new Diff(Operation.EQUAL, source[i++].text));
                    continue;
                }

                // e ends the current run of changes, at the next EQUAL or at the end of the list.
                var e = i;
                while (e < source.Count && source[e].operation != Operation.EQUAL)
                    e++;

                for (var k = i; k < e; k++)
                {
                    if (source[k].operation == Operation.INSERT)
                        result.Add(new Diff(Operation.DELETE, source[k].text));
                }

                for (var k = i; k < e; k++)
                {
                    if (source[k].operation == Operation.DELETE)
                        result.Add(new Diff(Operation.INSERT, source[k].text));
                }

                i = e;
            }

            return result;
        }

        /// <summary>
        /// Entry point. Each return before the loop over table pairs yields an empty Plan, leaving
        /// all table glyphs to the ordinary comparison.
        /// </summary>
        public static Plan Build(List<DocumentTable> tables1,
                                 List<DocumentTable> tables2,
                                 List<List<ProtoGlyph>> filteredGlyphs1,
                                 List<List<ProtoGlyph>> filteredGlyphs2,
                                 int[] pages1,
                                 int[] pages2)
        {
            var plan = new Plan();

            // Project maps page numbers to positions in a dictionary, so repeated page numbers
            // would overwrite each other; such input gets no table comparison at all.
            if ((pages1 != null && pages1.Distinct().Count() != pages1.Length) ||
                (pages2 != null && pages2.Distinct().Count() != pages2.Length))
            {
                return plan;
            }

            if (tables1 == null || tables2 == null || tables1.Count == 0 || tables2.Count == 0)
                return plan;

            var projA = Project(tables1, filteredGlyphs1, pages1);
            var projB = Project(tables2, filteredGlyphs2, pages2);
            if (projA.Count == 0 || projB.Count == 0)
                return plan;

            // Diff_Timeout is in seconds, which keeps each diff_main call short at the cost of
            // less minimal diffs on long texts.
            var dmp = new diff_match_patch { Diff_Timeout = 0.025f };

            // Same limit that Align applies, checked here so that oversized inputs skip the
            // fallback pairing below as well.
            if ((long)projA.Count * projB.Count > MAX_ALIGN_PAIRS)
                return plan;

            // This budget covers only the table-level alignment; each table pair below gets a
            // fresh one.
            var budget = new SimilarityBudget();
            var tableAlignment = Align(projA.Select(t => t.Text).ToArray(), projB.Select(t => t.Text).ToArray(),
                                       TABLE_MATCH_THRESHOLD, dmp, budget);
            var matchedA = new HashSet<int>(tableAlignment.Select(p => p.Key));
            var matchedB = new HashSet<int>(tableAlignment.Select(p => p.Value));

            // A single unmatched table on a page of each document is paired with its counterpart
            var tablePages = projA.Select((t, i) => new { PageIndex = t.PageIndex, Index = i })
                                  .Where(x => !matchedA.Contains(x.Index))
                                  .Select(x => x.PageIndex)
                                  .Distinct()
                                  .ToList();
            // Works on page positions, not absolute page numbers: a table is paired only when it
            // is the sole unmatched table at that position in both documents. These pairs are
            // appended after the aligned ones, so tableAlignment is not sorted from here on.
            foreach (var page in tablePages)
            {
                var aOnPage = projA.Select((t, i) => new { PageIndex = t.PageIndex, Index = i })
                                   .Where(x => x.PageIndex == page && !matchedA.Contains(x.Index))
                                   .Select(x => x.Index)
                                   .ToList();
                var bOnPage = projB.Select((t, i) => new { PageIndex = t.PageIndex, Index = i })
                                   .Where(x => x.PageIndex == page && !matchedB.Contains(x.Index))
                                   .Select(x => x.Index)
                                   .ToList();
                if (aOnPage.Count == 1 && bOnPage.Count == 1)
                {
                    tableAlignment.Add(new KeyValuePair<int, int>(aOnPage[0], bOnPage[0]));
                    matchedA.Add(aOnPage[0]);
                    matchedB.Add(bOnPage[0]);
                }
            }

            foreach (var pair in tableAlignment)
            {
                var tableA = projA[pair.Key];
                var tableB = projB[pair.Value];
                // Row alignment would be refused above this size anyway; skipping keeps the pair's
                // glyphs in the ordinary comparison.
                if ((long)tableA.Rows.Count * tableB.Rows.Count > MAX_ALIGN_PAIRS)
                    continue;

                // A separate Plan per table pair means a rejected pair leaves nothing in the
                // combined plan.
                var tablePlan = new Plan();
                if (!DiffTables(tableA, tableB, dmp, tablePlan, new SimilarityBudget()))
                    continue;

                foreach (var g in tablePlan.ExcludedGlyphs1)
                    plan.ExcludedGlyphs1.Add(g);
                foreach (var g in tablePlan.ExcludedGlyphs2)
                    plan.ExcludedGlyphs2.Add(g);
                plan.CellPairs.AddRange(tablePlan.CellPairs);
                plan.Unmatched1.AddRange(tablePlan.Unmatched1);
                plan.Unmatched2.AddRange(tablePlan.Unmatched2);
            }

            // Runs before the second call, so document 1 glyphs released here are already out of
            // plan.ExcludedGlyphs1 when the second call searches document 1 for matching text.
            ReleaseCellsFoundOutsideTables(plan.Unmatched1, plan.ExcludedGlyphs1, filteredGlyphs2, plan.ExcludedGlyphs2);
            ReleaseCellsFoundOutsideTables(plan.Unmatched2, plan.ExcludedGlyphs2, filteredGlyphs1, plan.ExcludedGlyphs1);

            return plan;
        }

        /// <summary>
        /// Removes each unmatched cell that reappears outside tables in the other document and
        /// takes its glyphs out of the excluded set, so the ordinary comparison handles them. A
        /// match needs the other document's non-excluded glyphs, with centers inside the cell's
        /// bounds grown by CELL_ELSEWHERE_TOLERANCE on the same page position, to spell the same
        /// text once whitespace is removed. Cells off the page range, with whitespace-only text or
        /// empty bounds stay unmatched.
        /// </summary>
        private static void ReleaseCellsFoundOutsideTables(List<GlyphGroup> unmatched,
                                                           HashSet<ProtoGlyph> excluded,
                                                           List<List<ProtoGlyph>> otherGlyphs,
                                                           HashSet<ProtoGlyph> otherExcluded)
        {
            unmatched.RemoveAll(group =>
            {
                if (group.PageIndex1 < 0 || group.PageIndex1 >= otherGlyphs.Count)
                    return false;

                var text = WithoutWhitespace(group.Glyphs);
                if (text.Length == 0)
                    return false;

                // Starting from Rect.Empty, the first Union takes the first glyph's rectangle as
                // is.
                var bounds = Rect.Empty;
                foreach (var glyph in group.Glyphs)
                    bounds.Union(glyph.ComputeDesignRect(0, glyph.Str.Length));
                if (bounds.IsEmpty)
                    return false;

                bounds.Inflate(CELL_ELSEWHERE_TOLERANCE, CELL_ELSEWHERE_TOLERANCE);
                var otherOnPage = otherGlyphs[group.PageIndex1]
                                  .Where(glyph => !otherExcluded.Contains(glyph) && Overlaps(bounds, glyph))
                                  .ToList();
                if (WithoutWhitespace(otherOnPage) != text)
                    return false;

                foreach (var glyph in group.Glyphs)
                    excluded.Remove(glyph);
                return true;
            });
        }

        /// <summary>
        /// A glyph counts as inside when the center of its rectangle lies in bounds; a glyph with
        /// an empty rectangle never does.
        /// </summary>
        private static bool Overlaps(Rect bounds, ProtoGlyph glyph)
        {
            var rect = glyph.ComputeDesignRect(0, glyph.Str.Length);
            return !rect.IsEmpty && bounds.Contains(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
        }

        private static string WithoutWhitespace(IEnumerable<ProtoGlyph> glyphs)
        {
            return new string(glyphs.SelectMany(glyph => glyph.Str).Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// Compares one table pair into plan and returns false when the pair should go to the
        /// ordinary comparison. Only glyphs of aligned rows are excluded; rows without a partner
        /// keep their glyphs in the ordinary comparison. Returns false without touching plan when
        /// the cost check fails, and returns false after filling plan when the budget ran out.
        /// </summary>
        private static bool DiffTables(ProjTable tableA, ProjTable tableB, diff_match_patch dmp, Plan plan, SimilarityBudget budget)
        {
            var columnMap = MapColumns(tableA, tableB, dmp, budget);
            var columnsA = new HashSet<int>(columnMap.Keys);
            var columnsB = new HashSet<int>(columnMap.Values);

            // Rows are aligned on the text of columns that have a partner, so text in extra or
            // dropped columns does not pull a row below ROW_MATCH_THRESHOLD.
            var rowsB = tableB.Rows.Select(r => RowAlignText(r, columnsB)).ToArray();
            var rowAlignment = Align(tableA.Rows.Select(r => RowAlignText(r, columnsA)).ToArray(), rowsB,
                                     ROW_MATCH_THRESHOLD, dmp, budget);

            var result = new Plan();
            var removedText = new System.Text.StringBuilder();
            var addedText = new System.Text.StringBuilder();
            foreach (var pair in rowAlignment)
            {
                var rowA = tableA.Rows[pair.Key];
                var rowB = tableB.Rows[pair.Value];
                foreach (var cell in rowA.Cells)
                    foreach (var glyph in cell.Glyphs)
                        result.ExcludedGlyphs1.Add(glyph);
                foreach (var cell in rowB.Cells)
                    foreach (var glyph in cell.Glyphs)
                        result.ExcludedGlyphs2.Add(glyph);

                // The concatenated aligned row texts feed the plain diff used as the cost
                // yardstick below.
                removedText.Append(rowA.Text);
                addedText.Append(rowB.Text);
                DiffRows(rowA, rowB, rowA.PageIndex, rowB.PageIndex, columnMap, dmp, result, budget);
            }

            // Example: a plain diff of the row texts changes 10 characters, so the limit is 20;
            // cell diffs and unmatched cells totalling 25 characters reject the pair. When the row
            // texts are equal the yardstick is 0, and any cell-level change rejects the pair.
            if (ChangedChars(result.CellPairs, result.Unmatched1, result.Unmatched2) >
                ChangedChars(removedText.ToString(), addedText.ToString(), dmp) * STRUCTURAL_COST_MARGIN)
                return false;

            foreach (var g in result.ExcludedGlyphs1)
                plan.ExcludedGlyphs1.Add(g);
            foreach (var g in result.ExcludedGlyphs2)
                plan.ExcludedGlyphs2.Add(g);
            plan.CellPairs.AddRange(result.CellPairs);
            plan.Unmatched1.AddRange(result.Unmatched1);
            plan.Unmatched2.AddRange(result.Unmatched2);
            // Build discards this table's Plan when this is false, so the copy made just above is
            // then lost.
            return !budget.Exhausted;
        }

        /// <summary>
        /// Counts characters in the non-EQUAL diff entries of each cell pair plus the full glyph
        /// text, whitespace included, of each unmatched cell on either side.
        /// </summary>
        private static long ChangedChars(List<CellPair> pairs, List<GlyphGroup> unmatched1, List<GlyphGroup> unmatched2)
        {
            long result = 0;
            foreach (var pair in pairs)
                foreach (var diff in pair.Diffs)
                    if (diff.operation != Operation.EQUAL)
                        result += diff.text.Length;
            foreach (var group in unmatched1)
                foreach (var glyph in group.Glyphs)
                    result += glyph.Str.Length;
            foreach (var group in unmatched2)
                foreach (var glyph in group.Glyphs)
                    result += glyph.Str.Length;
            return result;
        }

        /// <summary>
        /// Characters inserted or deleted by a plain diff of the two texts; equal texts skip the
        /// diff.
        /// </summary>
        private static long ChangedChars(string a, string b, diff_match_patch dmp)
        {
            if (a == b)
                return 0;
            long result = 0;
            foreach (var diff in dmp.diff_main(a, b, false))
                if (diff.operation != Operation.EQUAL)
                    result += diff.text.Length;
            return result;
        }

        /// <summary>
        /// Falls back to the whole row text when no columns are mapped or the mapped cells hold
        /// only whitespace, so such rows can still be aligned.
        /// </summary>
        private static string RowAlignText(ProjRow row, HashSet<int> columns)
        {
            if (columns.Count == 0)
                return row.Text;
            var aligned = new string(row.Cells.Where(c => columns.Contains(c.Column)).SelectMany(c => c.Text).ToArray());
            return aligned.Any(c => !char.IsWhiteSpace(c)) ? aligned : row.Text;
        }

        /// <summary>
        /// Pairs columns of the two tables by aligning their sampled text. Because Align keeps
        /// order, the mapping never crosses: if column 1 maps to 2, column 3 cannot map to 0.
        /// </summary>
        private static Dictionary<int, int> MapColumns(ProjTable a, ProjTable b, diff_match_patch dmp, SimilarityBudget budget)
        {
            var columnsA = ColumnTexts(a);
            var columnsB = ColumnTexts(b);
            var result = new Dictionary<int, int>();
            if (columnsA.Count == 0 || columnsB.Count == 0)
                return result;

            var alignment = Align(columnsA.Select(c => c.Value).ToArray(), columnsB.Select(c => c.Value).ToArray(),
                                  CELL_MATCH_THRESHOLD, dmp, budget);
            foreach (var pair in alignment)
                result[columnsA[pair.Key].Key] = columnsB[pair.Value].Key;
            return result;
        }

        /// <summary>
        /// Includes repeated header rows through AllRows, and returns columns sorted by column
        /// number so that Align sees them in left-to-right order.
        /// </summary>
        private static List<KeyValuePair<int, string>> ColumnTexts(ProjTable table)
        {
            var texts = new Dictionary<int, System.Text.StringBuilder>();
            foreach (var row in table.AllRows())
                foreach (var cell in row.Cells)
                {
                    System.Text.StringBuilder text;
                    if (!texts.TryGetValue(cell.Column, out text))
                        texts.Add(cell.Column, text = new System.Text.StringBuilder());
                    if (text.Length < COLUMN_SAMPLE_CHARS)
                        text.Append(cell.Text);
                }
            return texts.OrderBy(p => p.Key).Select(p => new KeyValuePair<int, string>(p.Key, p.Value.ToString())).ToList();
        }

        /// <summary>
        /// Tries three strategies in turn: anchors from the column map with the gaps filled by
        /// matching slots, then an index-by-index pairing when both rows share the same slots, then
        /// text alignment.
        /// </summary>
        private static List<KeyValuePair<int, int>> MatchCells(List<ProjCell> a,
                                                               List<ProjCell> b,
                                                               Dictionary<int, int> columnMap,
                                                               diff_match_patch dmp,
                                                               SimilarityBudget budget)
        {
            var result = AnchorsByColumnMap(a, b, columnMap);
            if (result.Count > 0)
                return FillGapsBySlot(a, b, result);

            if (SameLayout(a, b))
            {
                var layout = new List<KeyValuePair<int, int>>(a.Count);
                for (var i = 0; i < a.Count; i++)
                    layout.Add(new KeyValuePair<int, int>(i, i));
                return layout;
            }

            return Align(a.Select(c => c.Text).ToArray(), b.Select(c => c.Text).ToArray(),
                         CELL_MATCH_THRESHOLD, dmp, budget);
        }

        /// <summary>
        /// For each cell of a whose column maps to a column present in b, pairs it with the first b
        /// cell of that column. An anchor is kept only if it lies right of the previous one, so the
        /// pairs stay ordered. Example: map {0→0, 1→2}, b columns [0, 2, 2] gives anchors (0,0) and
        /// (1,1).
        /// </summary>
        private static List<KeyValuePair<int, int>> AnchorsByColumnMap(List<ProjCell> a,
                                                                       List<ProjCell> b,
                                                                       Dictionary<int, int> columnMap)
        {
            var result = new List<KeyValuePair<int, int>>();
            if (columnMap.Count == 0)
                return result;

            var columnIndex = new Dictionary<int, int>();
            for (var i = 0; i < b.Count; i++)
                if (!columnIndex.ContainsKey(b[i].Column))
                    columnIndex.Add(b[i].Column, i);

            var lastB = -1;
            for (var i = 0; i < a.Count; i++)
            {
                int bColumn;
                int j;
                if (columnMap.TryGetValue(a[i].Column, out bColumn) && columnIndex.TryGetValue(bColumn, out j) && j > lastB)
                {
                    result.Add(new KeyValuePair<int, int>(i, j));
                    lastB = j;
                }
            }
            return result;
        }

        /// <summary>
        /// Between consecutive anchors, and after the last one up to a closing sentinel, each a
        /// cell takes the next unused b cell in that gap with the same column and spans. Example:
        /// one anchor (1,1) in rows of three cells pairs a0 with b0 if their slots agree, keeps
        /// (1,1), then tries a2 with b2. The sentinel (a.Count, b.Count) only bounds the last gap
        /// and is never added.
        /// </summary>
        private static List<KeyValuePair<int, int>> FillGapsBySlot(List<ProjCell> a,
                                                                   List<ProjCell> b,
                                                                   List<KeyValuePair<int, int>> anchors)
        {
            var result = new List<KeyValuePair<int, int>>(anchors.Count);
            var aFrom = 0;
            var bFrom = 0;
            foreach (var anchor in anchors.Concat(new[] { new KeyValuePair<int, int>(a.Count, b.Count) }))
            {
                var bCursor = bFrom;
                for (var i = aFrom; i < anchor.Key; i++)
                {
                    var j = bCursor;
                    while (j < anchor.Value && !SameSlot(a[i], b[j]))
                        j++;
                    if (j < anchor.Value)
                    {
                        result.Add(new KeyValuePair<int, int>(i, j));
                        bCursor = j + 1;
                    }
                }

                if (anchor.Key < a.Count)
                    result.Add(anchor);
                aFrom = anchor.Key + 1;
                bFrom = anchor.Value + 1;
            }
            return result.OrderBy(p => p.Key).ToList();
        }

        /// <summary>
        /// True when both rows have the same number of cells and each position has the same column
        /// and spans.
        /// </summary>
        private static bool SameLayout(List<ProjCell> a, List<ProjCell> b)
        {
            if (a.Count != b.Count)
                return false;
            for (var i = 0; i < a.Count; i++)
                if (!SameSlot(a[i], b[i]))
                    return false;
            return true;
        }

        private static bool SameSlot(ProjCell a, ProjCell b)
        {
            return a.Column == b.Column && a.ColumnSpan == b.ColumnSpan && a.RowSpan == b.RowSpan;
        }

        /// <summary>
        /// Adds a CellPair for each aligned cell pair whose texts differ beyond whitespace, and an
        /// unmatched group for each cell without a partner that has glyphs. Aligned cells differing
        /// only in whitespace produce no pair, yet their glyphs stay excluded by DiffTables, so
        /// such changes are not reported.
        /// </summary>
        private static void DiffRows(ProjRow rowA,
                                     ProjRow rowB,
                                     int pageIndex,
                                     int pageIndex2,
                                     Dictionary<int, int> columnMap,
                                     diff_match_patch dmp,
                                     Plan plan,
                                     SimilarityBudget budget)
        {
            var cellAlignment = MatchCells(rowA.Cells, rowB.Cells, columnMap, dmp, budget);
            var matchedA = new HashSet<int>(cellAlignment.Select(p => p.Key));
            var matchedB = new HashSet<int>(cellAlignment.Select(p => p.Value));

            foreach (var pair in cellAlignment)
            {
                var cellA = rowA.Cells[pair.Key];
                var cellB = rowB.Cells[pair.Value];
                if (!CompareIgnoreWhitespace(cellA.Text, cellB.Text))
                {
                    var cellDiffs = dmp.diff_main(cellA.Text, cellB.Text, false);
                    // Semantic cleanup is applied only when there are more than two entries.
                    if (cellDiffs.Count > 2)
                        dmp.diff_cleanupSemantic(cellDiffs);
                    plan.CellPairs.Add(new CellPair(cellA.Glyphs, cellB.Glyphs, pageIndex, pageIndex2, cellDiffs));
                }
            }

            for (var i = 0; i < rowA.Cells.Count; i++)
            {
                if (!matchedA.Contains(i) && rowA.Cells[i].Glyphs.Count > 0)
                    plan.Unmatched1.Add(new GlyphGroup(rowA.Cells[i].Glyphs, pageIndex));
            }
            for (var i = 0; i < rowB.Cells.Count; i++)
            {
                if (!matchedB.Contains(i) && rowB.Cells[i].Glyphs.Count > 0)
                    plan.Unmatched2.Add(new GlyphGroup(rowB.Cells[i].Glyphs, pageIndex2));
            }
        }

        /// <summary>
        /// Builds comparable tables for one document. Cells keep only glyphs found in the filtered
        /// page lists, compared by reference. Tables on pages outside the selection, or left with
        /// no glyphs, are dropped, and the rest are sorted by page position and Top before
        /// fragments are joined.
        /// </summary>
        private static List<ProjTable> Project(List<DocumentTable> tables, List<List<ProtoGlyph>> filteredGlyphs, int[] pages)
        {
            var glyphSet = new HashSet<ProtoGlyph>(ReferenceComparer<ProtoGlyph>.Instance);
            foreach (var page in filteredGlyphs)
                foreach (var glyph in page)
                    glyphSet.Add(glyph);

            var pagePositions = new Dictionary<int, int>();
            // Without a page list, the page number and its position in filteredGlyphs coincide.
            if (pages == null || pages.Length == 0)
            {
                for (var index = 0; index < filteredGlyphs.Count; index++)
                    pagePositions[index] = index;
            }
            else
            {
                // Keys are pages[i] - 1, so a table whose PageNumber is 4 gets position i where
                // pages[i] is 5.
                for (var i = 0; i < pages.Length; i++)
                    pagePositions[pages[i] - 1] = i;
            }

            var result = new List<ProjTable>();
            foreach (var table in tables)
            {
                int pageIndex;
                if (!pagePositions.TryGetValue(table.PageNumber, out pageIndex))
                    continue;

                var rows = new List<ProjRow>();
                foreach (var row in table.Rows)
                {
                    // A negative column number is replaced by the cell's index in its row.
                    var cells = row.Select((c, index) => new ProjCell(c.Glyphs.Where(glyphSet.Contains).ToList(),
                                                                       c.Column < 0 ? index : c.Column,
                                                                       c.ColumnSpan,
                                                                       c.RowSpan)).ToList();
                    rows.Add(new ProjRow(pageIndex, cells));
                }

                if (rows.Any(r => r.Cells.Any(c => c.Glyphs.Count > 0)))
                {
                    result.Add(new ProjTable(pageIndex, table.PageNumber, rows,
                                             table.Left, table.Top, table.Right, table.Bottom,
                                             table.PageWidth, table.PageHeight, table.HasPageGeometry));
                }
            }
            return JoinPageFragments(result.OrderBy(t => t.PageIndex).ThenBy(t => t.Top).ToList());
        }

        /// <summary>
        /// Each fragment is compared only with the last table built so far; Append updates that
        /// table's last page, so a table can grow over several consecutive pages.
        /// </summary>
        private static List<ProjTable> JoinPageFragments(List<ProjTable> fragments)
        {
            var result = new List<ProjTable>();
            foreach (var fragment in fragments)
            {
                var previous = result.LastOrDefault();
                if (previous != null && CanContinueOnNextPage(previous, fragment))
                    previous.Append(fragment, RepeatedHeaderRows(previous, fragment));
                else
                    result.Add(fragment);
            }
            return result;
        }

        /// <summary>
        /// Joins two fragments only if both have page geometry and they lie on consecutive absolute
        /// pages that are also consecutive positions. The earlier one must have its Bottom at 72%
        /// of page height or more and the later its Top at 28% or less, with the same dominant
        /// column layout. Left and right edges, as fractions of page width, may differ by at most
        /// 0.08: on a 600-wide page, lefts of 50 and 90 give 0.083 and 0.15, a gap of 0.067, which
        /// passes.
        /// </summary>
        private static bool CanContinueOnNextPage(ProjTable previous, ProjTable next)
        {
            if (!previous.HasPageGeometry || !next.HasPageGeometry ||
                next.AbsoluteFirstPage != previous.AbsoluteLastPage + 1 ||
                next.PageIndex != previous.LastPageIndex + 1)
                return false;

            if (previous.Bottom < previous.PageHeight * 0.72f || next.Top > next.PageHeight * 0.28f)
                return false;

            var previousLayout = DominantColumnLayout(previous.Rows);
            var nextLayout = DominantColumnLayout(next.Rows);
            // A null layout means no row of the earlier fragment has two or more cells, so the
            // fragments are never joined.
            if (previousLayout is null || previousLayout != nextLayout)
                return false;

            var previousLeft = previous.Left / previous.PageWidth;
            var previousRight = previous.Right / previous.PageWidth;
            var nextLeft = next.Left / next.PageWidth;
            var nextRight = next.Right / next.PageWidth;
            return Math.Abs(previousLeft - nextLeft) <= 0.08f &&
                   Math.Abs(previousRight - nextRight) <= 0.08f;
        }

        /// <summary>
        /// Most frequent row layout among rows with at least two cells; on a tie, the group whose
        /// first row has more cells wins, then the one seen first. Returns null when no row
        /// qualifies.
        /// </summary>
        private static string DominantColumnLayout(List<ProjRow> rows)
        {
            return rows.Select(RowLayout)
                       .Where(layout => layout.ColumnCount >= 2)
                       .GroupBy(layout => layout.Key)
                       .OrderByDescending(group => group.Count())
                       .ThenByDescending(group => group.First().ColumnCount)
                       .Select(group => group.Key)
                       .FirstOrDefault();
        }

        /// <summary>
        /// Key lists each cell's column and column span in column order, for example "0:1;1:2;3:1".
        /// </summary>
        private static (string Key, int ColumnCount) RowLayout(ProjRow row)
        {
            var key = string.Join(";", row.Cells.OrderBy(c => c.Column)
                                                 .Select(c => c.Column.ToString() + ":" + c.ColumnSpan.ToString()));
            return (key, row.Cells.Count);
        }

        /// <summary>
        /// Counts how many leading rows of the next fragment repeat rows of the earlier one. Each
        /// of the first five rows of the earlier fragment is tried as a start, matching up to three
        /// rows in a row, and the longest run wins. Example: rows 0 and 1 repeated at the top of
        /// the next page give 2.
        /// </summary>
        private static int RepeatedHeaderRows(ProjTable previous, ProjTable next)
        {
            var result = 0;
            var maxRows = Math.Min(5, previous.Rows.Count);
            for (var start = 0; start < maxRows; start++)
            {
                int length;
                for (length = 0; length < 3 &&
                                 start + length < previous.Rows.Count &&
                                 length < next.Rows.Count &&
                                 SameRowStructureAndText(previous.Rows[start + length], next.Rows[length]); length++)
                {
                }

                if (length > result)
                    result = length;
            }
            return result;
        }

        /// <summary>
        /// Rows match when they have the same cell count and, position by position, the same
        /// column, spans and text apart from whitespace.
        /// </summary>
        private static bool SameRowStructureAndText(ProjRow left, ProjRow right)
        {
            if (left.Cells.Count != right.Cells.Count)
                return false;

            for (var i = 0; i < left.Cells.Count; i++)
            {
                var leftCell = left.Cells[i];
                var rightCell = right.Cells[i];
                if (leftCell.Column != rightCell.Column ||
                    leftCell.ColumnSpan != rightCell.ColumnSpan ||
                    leftCell.RowSpan != rightCell.RowSpan ||
                    !CompareIgnoreWhitespace(leftCell.Text, rightCell.Text))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Mutable work allowance passed by reference through one round of alignment. Exhausted
        /// stays set once any Similarity call was refused, even though later, cheaper calls may
        /// still fit into Remaining.
        /// </summary>
        private sealed class SimilarityBudget
        {
            public long Remaining = MAX_SIMILARITY_WORK;
            public bool Exhausted;
        }

        /// <summary>
        /// Needleman-Wunsch style global alignment over string similarity maximizing the total similarity of the aligned pairs.
        /// </summary>
        private static List<KeyValuePair<int, int>> Align(string[] a,
                                                          string[] b,
                                                          double threshold,
                                                          diff_match_patch dmp,
                                                          SimilarityBudget budget)
        {
            var result = new List<KeyValuePair<int, int>>();
            if (a.Length == 0 || b.Length == 0)
                return result;
            if ((long)a.Length * b.Length > MAX_ALIGN_PAIRS)
                return result;

            // Whitespace is removed before scoring, so layout spacing does not affect similarity.
            a = a.Select(Normalize).ToArray();
            b = b.Select(Normalize).ToArray();

            // moves: 1 - pair a[i - 1] with b[j - 1], 2 - skip a[i - 1], 3 - skip b[j - 1]
            var previousWeights = new double[b.Length + 1];
            var currentWeights = new double[b.Length + 1];
            var moves = new byte[a.Length + 1, b.Length + 1];
            for (var i = 1; i <= a.Length; i++)
            {
                for (var j = 1; j <= b.Length; j++)
                {
                    var similarity = Similarity(a[i - 1], b[j - 1], dmp, budget);
                    var weight = previousWeights[j];
                    byte move = 2;
                    if (currentWeights[j - 1] > weight)
                    {
                        weight = currentWeights[j - 1];
                        move = 3;
                    }
                    if (similarity >= threshold && previousWeights[j - 1] + similarity > weight)
                    {
                        weight = previousWeights[j - 1] + similarity;
                        move = 1;
                    }

                    currentWeights[j] = weight;
                    moves[i, j] = move;
                }

                var swap = previousWeights;
                previousWeights = currentWeights;
                currentWeights = swap;
                Array.Clear(currentWeights, 0, currentWeights.Length);
            }

            // Backtracks from the bottom-right corner; moves in row or column 0 are never read
            // because the loop stops when either index reaches 0.
            var ia = a.Length;
            var ib = b.Length;
            while (ia > 0 && ib > 0)
            {
                switch (moves[ia, ib])
                {
                    case 1:
                        result.Add(new KeyValuePair<int, int>(ia - 1, ib - 1));
                        ia--;
                        ib--;
                        break;
                    case 2:
                        ia--;
                        break;
                    default:
                        ib--;
                        break;
                }
            }

            result.Reverse();
            return result;
        }

        /// <summary>
        /// Returns 1 minus the Levenshtein distance over the longer length. Example: "abcd" against
        /// "abxd" has distance 1 and scores 0.75. Strings whose shorter length is under a quarter
        /// of the longer one, such as 3 against 13 characters, score 0 without a diff.
        /// </summary>
        private static double Similarity(string a, string b, diff_match_patch dmp, SimilarityBudget budget)
        {
            if (a == b)
                return 1;

            var maxLength = Math.Max(a.Length, b.Length);
            if (maxLength == 0)
                return 1;

            var minLength = Math.Min(a.Length, b.Length);
            if (minLength * 4L < maxLength)
                return 0;

            var prefix = 0;
            while (prefix < minLength && a[prefix] == b[prefix])
                prefix++;
            var suffix = 0;
            while (suffix < minLength - prefix && a[a.Length - 1 - suffix] == b[b.Length - 1 - suffix])
                suffix++;
            // Work is estimated from the part left after the common prefix and suffix. A call that
            // would exceed the remaining budget scores 0 and marks the budget exhausted.
            long work = (long)Math.Max(1, a.Length - prefix - suffix) * Math.Max(1, b.Length - prefix - suffix);
            if (work > budget.Remaining)
            {
                budget.Exhausted = true;
                return 0;
            }
            budget.Remaining -= work;

            var diffs = dmp.diff_main(a, b, false);
            var distance = dmp.diff_levenshtein(diffs);
            return 1 - (double)distance / Math.Max(a.Length, b.Length);
        }

        private static string Normalize(string text)
        {
            return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        private static bool CompareIgnoreWhitespace(string str1, string str2)
        {
            var a = str1.Where(c => !char.IsWhiteSpace(c));
            var b = str2.Where(c => !char.IsWhiteSpace(c));
            return a.SequenceEqual(b);
        }

        /// <summary>
        /// A table projected onto the filtered glyphs, possibly joined from fragments on
        /// consecutive pages. PageIndex and Top come from the first fragment, while LastPageIndex,
        /// the absolute last page and the edges and page size come from the last one, which
        /// CanContinueOnNextPage compares against the next fragment.
        /// </summary>
        private class ProjTable
        {
            public ProjTable(int pageIndex, int absolutePage, List<ProjRow> rows,
                             float left, float top, float right, float bottom,
                             float pageWidth, float pageHeight, bool hasPageGeometry)
            {
                PageIndex = pageIndex;
                LastPageIndex = pageIndex;
                AbsoluteFirstPage = absolutePage;
                AbsoluteLastPage = absolutePage;
                Rows = rows;
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                PageWidth = pageWidth;
                PageHeight = pageHeight;
                HasPageGeometry = hasPageGeometry;
            }

            public int PageIndex { get; }
            public int LastPageIndex { get; private set; }
            public int AbsoluteFirstPage { get; }
            public int AbsoluteLastPage { get; private set; }
            public List<ProjRow> Rows { get; }
            public List<ProjRow> RepeatedHeaderRows { get; } = new List<ProjRow>();
            public float Left { get; private set; }
            public float Top { get; }
            public float Right { get; private set; }
            public float Bottom { get; private set; }
            public float PageWidth { get; private set; }
            public float PageHeight { get; private set; }
            public bool HasPageGeometry { get; }

            /// <summary>
            /// Covers Rows only, so repeated header rows do not count in table alignment.
            /// </summary>
            public string Text => string.Concat(Rows.Select(r => r.Text));

            /// <summary>
            /// The first repeatedHeaderRows rows of the fragment, and any headers it had already
            /// collected, go to RepeatedHeaderRows. Only the remaining rows join Rows and are
            /// aligned and diffed.
            /// </summary>
            public void Append(ProjTable fragment, int repeatedHeaderRows)
            {
                RepeatedHeaderRows.AddRange(fragment.Rows.Take(repeatedHeaderRows));
                RepeatedHeaderRows.AddRange(fragment.RepeatedHeaderRows);
                Rows.AddRange(fragment.Rows.Skip(repeatedHeaderRows));
                LastPageIndex = fragment.LastPageIndex;
                AbsoluteLastPage = fragment.AbsoluteLastPage;
                Left = fragment.Left;
                Right = fragment.Right;
                Bottom = fragment.Bottom;
                PageWidth = fragment.PageWidth;
                PageHeight = fragment.PageHeight;
            }

            public IEnumerable<ProtoGlyph> AllGlyphs()
            {
                return AllRows().SelectMany(r => r.Cells).SelectMany(c => c.Glyphs);
            }

            /// <summary>
            /// Rows followed by the repeated header rows; ColumnTexts reads these so that headers
            /// still feed column matching.
            /// </summary>
            public IEnumerable<ProjRow> AllRows()
            {
                return Rows.Concat(RepeatedHeaderRows);
            }
        }

        /// <summary>
        /// One row of a projected table; PageIndex is the page position of the fragment the row
        /// came from, so rows of a joined table keep their own pages.
        /// </summary>
        private class ProjRow
        {
            public ProjRow(int pageIndex, List<ProjCell> cells)
            {
                PageIndex = pageIndex;
                Cells = cells;
                // Text is computed once here, so the cell list should not change after
                // construction.
                Text = string.Concat(cells.Select(c => c.Text));
            }

            public int PageIndex { get; }
            public List<ProjCell> Cells { get; }
            public string Text { get; }
        }

        /// <summary>
        /// A cell restricted to the filtered glyphs; Text is their concatenated strings and is
        /// empty when no glyph remained.
        /// </summary>
        private class ProjCell
        {
            public ProjCell(List<ProtoGlyph> glyphs, int column, int columnSpan, int rowSpan)
            {
                Glyphs = glyphs;
                Column = column;
                ColumnSpan = columnSpan;
                RowSpan = rowSpan;
                Text = string.Concat(glyphs.Select(g => g.Str));
            }

            public int Column { get; }
            public int ColumnSpan { get; }
            public int RowSpan { get; }
            public List<ProtoGlyph> Glyphs { get; }
            public string Text { get; }
        }
    }
}
