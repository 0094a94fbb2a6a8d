/*
 * Indexes each page's glyphs twice: as the page's own list and as a quad tree keyed by glyph
 * location. It then answers which glyphs of the chosen pages fall inside a rectangle. PrepareData
 * appends to both collections in page order and must run before GetFilteredGlyphs.
 * GetFilteredGlyphs selects pages by 1-based number and range-searches their trees. It then keeps
 * each page list in its own order, dropping glyphs the search did not return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.DocumentComparer.DataStructures;

namespace Welletec.Pilot.DocumentComparer
{
    internal class PageAnalyzerData
    {
        /// <summary>
        /// One quad tree per prepared page, in the order the pages were passed to PrepareData.
        /// </summary>
        private readonly List<QuadTree<ProtoGlyph>> _quadGlyphTree = new List<QuadTree<ProtoGlyph>>();
        /// <summary>
        /// Each page's glyph list, kept in the same order as the trees; these lists are filtered
        /// and returned.
        /// </summary>
        private readonly List<List<ProtoGlyph>> _quadGlyphList = new List<List<ProtoGlyph>>();
        
        public void PrepareData(IEnumerable<PageElements> pageElements)
        {
            PrepareData(pageElements, _quadGlyphTree, _quadGlyphList);
        }

        /// <summary>
        /// Returns one list per selected page. Passing Rect.Empty skips the search, so the page
        /// lists come back whole. A null or empty pages array selects every page.
        /// </summary>
        public List<List<ProtoGlyph>> GetFilteredGlyphs(Rect compareRect, int[] pages)
        {
            var treeByPages = FilterByPages(pages, _quadGlyphTree);
            var rectGlyphs = SearchInQuadTree(compareRect, treeByPages);
            
            var listByPages = FilterByPages(pages, _quadGlyphList);

            if (rectGlyphs == null)
                return listByPages;

            return listByPages.Select((page, i) =>
                {
                    // rectGlyphs[i] and listByPages[i] refer to the same page because both were
                    // filtered with the same pages array. The set only decides membership, so the
                    // result keeps the page list's order.
                    var set = new HashSet<ProtoGlyph>(rectGlyphs[i], ReferenceComparer<ProtoGlyph>.Instance);
                    return page.Where(set.Contains).ToList();
                })
                .ToList();
        }
        
        private List<List<T>> SearchInQuadTree<T>(Rect compareRect, IEnumerable<QuadTree<T>> quadTree)
        {
            // A null result tells GetFilteredGlyphs that no spatial filtering applies.
            if (compareRect == Rect.Empty)
                return null;
            
            var quadList = new List<List<T>>();
            foreach (var tree in quadTree)
            {
                var topLeft = new Point(compareRect.TopLeft.X, compareRect.TopLeft.Y);
                var bottomRight = new Point(compareRect.BottomRight.X, compareRect.BottomRight.Y);
                // The corners are copied into the tree's own Rectangle type. Only the stored glyph
                // (Item2) of each hit is kept.
                var quad = tree.RangeSearch(new DataStructures.Rectangle(topLeft, bottomRight))
                    .Select(x => x.Item2)
                    .ToList();
                quadList.Add(quad);
            }

            return quadList;
        }

        private void PrepareData(IEnumerable<PageElements> doc, ICollection<QuadTree<ProtoGlyph>> glyphTree, ICollection<List<ProtoGlyph>> glyphList)
        {            
            foreach (var pageElements in doc)
            {
                PrepareGlyphs(glyphTree, glyphList, pageElements);
            }
        }

        private static void PrepareGlyphs(ICollection<QuadTree<ProtoGlyph>> glyphTree, ICollection<List<ProtoGlyph>> glyphList, PageElements pageElements)
        {
            try
            {
                var pageGlyphs = pageElements.ProtoGlyphs;
                    
                // Stored as ProtoGlyphs returned it, without copying.
                glyphList.Add(pageGlyphs);

                var tree = new QuadTree<ProtoGlyph>();
                
                // A single glyph forms one part. Otherwise the list is passed to Split with half
                // the count as its argument, and the parts are inserted from the last one to the
                // first.
                var threePartGlyphs = pageGlyphs.Count == 1 ? new List<IEnumerable<ProtoGlyph>> { pageGlyphs.ToList()} : pageGlyphs.Split(pageGlyphs.Count / 2).ToList();
                for (var i = threePartGlyphs.Count - 1; i >= 0; i--)
                {
                    foreach (var glyph in threePartGlyphs[i])
                    {
                        tree.Insert(glyph.Location, glyph);
                    }
                }

                glyphTree.Add(tree);
            }
            catch
            {
                // If building the tree fails, the page still gets an empty tree, so a search on
                // that page finds nothing.
                glyphTree.Add(new QuadTree<ProtoGlyph>());
            }
        }

        /// <summary>
        /// Page numbers are 1-based: page 1 reads index 0. A number outside 1..Count throws
        /// ArgumentOutOfRangeException from the list indexer. Repeated numbers give repeated
        /// entries.
        /// </summary>
        private List<T> FilterByPages<T>(IReadOnlyList<int> pages, List<T> treeList)
        {
            var treeByPages = new List<T>();
            if (pages != null && pages.Any())
            {
                for (var i = 0; i < pages.Count; i++)
                {
                    var pageNumber = pages[i];
                    treeByPages.Add(treeList[pageNumber - 1]);
                }
            }
            else
            {
                // Without a selection, the stored list itself is returned, not a copy.
                treeByPages = treeList;
            }

            return treeByPages;
        }
    }
    
}
