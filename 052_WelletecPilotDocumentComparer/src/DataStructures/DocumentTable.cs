/*
 * Describes tables found on a page. DocumentTable holds the page number, rows of TableCellData,
 * the table's bounding box and the page size. TableCellData holds a cell's glyphs, column, spans,
 * and a Text joined from the glyph strings.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.DocumentComparer.DataStructures
{
    public class DocumentTable
    {
        public DocumentTable(int pageNumber, List<List<TableCellData>> rows, float left, float top, float right, float bottom,
            float pageWidth, float pageHeight)
        {
            PageNumber = pageNumber;
            Rows = rows;
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            PageWidth = pageWidth;
            PageHeight = pageHeight;
        }

        public int PageNumber { get; }
        public List<List<TableCellData>> Rows { get; }

        /// <summary>Bounding box of the table within the page.</summary>
        public float Left { get; }
        public float Top { get; }
        public float Right { get; }
        public float Bottom { get; }

        /// <summary>The page's size, in the same units as the bounding box.</summary>
        public float PageWidth { get; }
        public float PageHeight { get; }

        /// <summary>
        /// True only when both page sizes are positive and the box has positive width and height.
        /// For example, Left 10 and Right 10 gives false.
        /// </summary>
        public bool HasPageGeometry => PageWidth > 0 && PageHeight > 0 && Right > Left && Bottom > Top;
    }

    public class TableCellData
    {
        public TableCellData(List<ProtoGlyph> glyphs, int column, int rowSpan, int columnSpan)
        {
            Glyphs = glyphs;
            // Text is built once, here. Later changes to the Glyphs list do not update it, and a
            // null glyphs list makes Select throw.
            Text = string.Concat(glyphs.Select(g => g.Str));
            Column = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
        }

        public int Column { get; }
        public int RowSpan { get; }
        public int ColumnSpan { get; }
        public List<ProtoGlyph> Glyphs { get; }
        public string Text { get; }
    }
}
