/*
 * Copy puts a recognized table on the clipboard as plain text and as an HTML table, and builds
 * both from the grid that Layout returns. Layout anchors each cell at its top-left slot and marks
 * the slots its spans cover. Text output leaves covered slots as empty fields, while HTML output
 * omits them so that rowspan and colspan fill the gap.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using Welletec.Pilot.XpsRender.TileRender;
using log4net;

namespace Welletec.Pilot.XpsRender
{
    /// <summary>
    /// Копирование распознанной таблицы в буфер обмена: текст - для вставки в Excel (разделитель -
    /// табуляция, переносы строк и табуляции внутри ячеек заменяются пробелами), HTML-вариант - для вставки
    /// в Word с сохранением объединений. Матрица размещения строится из объединённых ячеек.
    /// </summary>
    public static class TableClipboard
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TableClipboard));

        public static void Copy(PageTable table)
        {
            if (table == null)
                return;
            try
            {
                var data = new DataObject();
                data.SetData(DataFormats.UnicodeText, ToText(table));
                data.SetData(DataFormats.Html, new MemoryStream(ToClipboardHtml(ToHtml(table))));
                // Passing true keeps the data on the clipboard after the application exits. Any
                // exception from building or setting the data is logged and not rethrown.
                Clipboard.SetDataObject(data, true);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to copy table to clipboard", ex);
            }
        }

        /// <summary>
        /// Матрица раскладки: Cells[row, col] - ячейка в верхнем левом углу объединения (иначе null),
        /// Covered[row, col] - ячейка покрыта объединением сверху или слева.
        /// </summary>
        private static TableCell[,] Layout(PageTable table, out bool[,] covered)
        {
            var cells = new TableCell[table.Rows, table.Columns];
            covered = new bool[table.Rows, table.Columns];
            foreach (var cell in table.Cells)
            {
                // Cells whose anchor lies outside the table are dropped whole, so they neither
                // appear nor mark other slots as covered.
                if (cell.Row < 0 || cell.Column < 0 || cell.Row >= table.Rows || cell.Column >= table.Columns)
                    continue;
                cells[cell.Row, cell.Column] = cell;
                // Spans are clipped to the table edge: a cell at row 2 with RowSpan 3 in a 4-row
                // table covers rows 2 and 3 only.
                for (var r = cell.Row; r < Math.Min(table.Rows, cell.Row + cell.RowSpan); r++)
                for (var c = cell.Column; c < Math.Min(table.Columns, cell.Column + cell.ColumnSpan); c++)
                    if (r != cell.Row || c != cell.Column)
                        covered[r, c] = true;
            }
            return cells;
        }

        private static string ToText(PageTable table)
        {
            var cells = Layout(table, out _);
            var sb = new StringBuilder();
            for (var r = 0; r < table.Rows; r++)
            {
                for (var c = 0; c < table.Columns; c++)
                {
                    // A tab precedes every column but the first, so each line has Columns - 1 tabs
                    // and covered slots stay as empty fields, which keeps the columns aligned.
                    if (c > 0)
                        sb.Append('\t');
                    var cell = cells[r, c];
                    if (cell != null)
                        sb.Append(cell.Text.Replace('\n', ' ').Replace('\t', ' '));
                }
                sb.Append("\r\n");
            }
            return sb.ToString();
        }

        private static string ToHtml(PageTable table)
        {
            var cells = Layout(table, out var covered);
            var sb = new StringBuilder("<table border=\"1\" cellspacing=\"0\">");
            for (var r = 0; r < table.Rows; r++)
            {
                sb.Append("<tr>");
                for (var c = 0; c < table.Columns; c++)
                {
                    var cell = cells[r, c];
                    if (cell == null)
                    {
                        // Covered slots emit no td because the spanning cell fills them, but an
                        // uncovered empty slot still needs one to keep the row width.
                        if (!covered[r, c])
                            sb.Append("<td></td>");
                        continue;
                    }
                    sb.Append("<td");
                    if (cell.RowSpan > 1)
                        sb.Append(" rowspan=\"").Append(cell.RowSpan).Append('"');
                    if (cell.ColumnSpan > 1)
                        sb.Append(" colspan=\"").Append(cell.ColumnSpan).Append('"');
                    // Text is HTML-encoded before newlines become <br>, so the inserted tags
                    // survive while markup characters in the cell are escaped.
                    sb.Append('>').Append(WebUtility.HtmlEncode(cell.Text).Replace("\n", "<br>")).Append("</td>");
                }
                sb.Append("</tr>");
            }
            return sb.Append("</table>").ToString();
        }

        /// <summary>
        /// HTML-буфер обмена требует заголовка с позициями фрагмента; генерируем стандартный.
        /// </summary>
        private static byte[] ToClipboardHtml(string fragment)
        {
            var utf8 = new UTF8Encoding(false);
            const string template = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
            // Every offset is padded to ten digits, so the header measured with zeros is as long
            // as the final one: 105 bytes, which is also StartHTML. The encoding writes no byte
            // order mark.
            var headerLen = utf8.GetByteCount(string.Format(template, 0, 0, 0, 0));
            const string prefix = "<html><body>\r\n<!--StartFragment-->";
            const string suffix = "<!--EndFragment-->\r\n</body></html>";
            // With the 34-byte prefix, StartFragment is 139. A 100-byte fragment then gives
            // EndFragment 239, and the 34-byte suffix gives EndHTML 273.
            var startFragment = headerLen + utf8.GetByteCount(prefix);
            var endFragment = startFragment + utf8.GetByteCount(fragment);
            var endHtml = endFragment + utf8.GetByteCount(suffix);
            var html = string.Format(template, headerLen, endHtml, startFragment, endFragment) + prefix + fragment + suffix;
            return utf8.GetBytes(html);
        }
    }
}
