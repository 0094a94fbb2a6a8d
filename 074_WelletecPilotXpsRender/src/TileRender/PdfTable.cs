/*
 * Immutable descriptions of a table found on a page: its bounds and grid size, and its cells, each
 * with a row, a column, spans, bounds and text.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public class PageTable
    {
        public PageTable(FZRectangle bounds, int rows, int columns, IReadOnlyList<TableCell> cells)
        {
            Bounds = bounds;
            Rows = rows;
            Columns = columns;
            Cells = cells;
        }

        public FZRectangle Bounds { get; }
        public int Rows { get; }
        public int Columns { get; }
        public IReadOnlyList<TableCell> Cells { get; }

        /// <summary>
        /// The bounds include all four sides, so a point exactly on the border counts as inside;
        /// this assumes X0 &lt;= X1 and Y0 &lt;= Y1.
        /// </summary>
        public bool Contains(float x, float y)
        {
            return x >= Bounds.X0 && x <= Bounds.X1 && y >= Bounds.Y0 && y <= Bounds.Y1;
        }
    }

    public class TableCell
    {
        public TableCell(int row, int column, int rowSpan, int columnSpan, FZRectangle bounds, string text)
        {
            Row = row;
            Column = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
            Bounds = bounds;
            Text = text;
        }

        public int Row { get; }
        public int Column { get; }
        public int RowSpan { get; }
        public int ColumnSpan { get; }
        public FZRectangle Bounds { get; }
        public string Text { get; }
    }
}
