/*
 * Turns text into Code 128 bar graphics and XPS canvas markup for labels. Encode yields a ZXing
 * bit matrix, and its first row is walked in runs, with GetEndX finding where each dark run stops.
 * Each run becomes one filled rectangle, either as separate Path elements on a canvas or as one
 * combined geometry. GetBarcodeForXps instead takes an already built bar path and/or TextBlock and
 * turns page alignment into the canvas translation. Canvas results come back as a tuple of markup
 * plus the Uri and Stream from XpsWriter's glyph step (null when no text is drawn), with the last
 * item 0.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using Welletec.Pilot.XpsRender.Tools;
using ZXing;
using ZXing.Common;
using BarcodeWriter = ZXing.BarcodeWriterGeneric;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public class BarcodeCreator: IBarCodeCreator
    {
        /// <summary>
        /// The canvas RenderTransform scales uniformly by scale and translates by offsetX/offsetY.
        /// All string arguments are inserted verbatim, so they must already be invariant-culture
        /// numbers. Bars use one unit per matrix column and are barcodeHeight tall.
        /// </summary>
        public static Tuple<string, Uri, Stream, int> GetBarcodeInPathes(string content, string offsetX, string offsetY, string barcodeHeight, string scale, bool showText, bool textOnly)
        {
            var glyphsInformation = new Tuple<string, Uri, Stream, int>(string.Empty, null, null, 0);
            var result = new StringBuilder();
            var matrix = Encode(content);
            result.AppendFormat(CultureInfo.InvariantCulture, "<Canvas Name=\"barcode\" RenderTransform=\"{2}, 0, 0, {2}, {0}, {1}\">",offsetX,offsetY,scale );
            if (!textOnly)
            {
                // With PureBarcode each column is a full-height bar or space, so only row 0 is
                // read. After a run, x jumps to its end column, which is known to be a space, and
                // the increment moves past it. Example: row 1,1,0,1 gives rectangles 0–2 and 3–4.
                for (int x = 0; x < matrix.Width; x++)
                {
                    if (matrix[x, 0])
                    {
                        var end = GetEndX(matrix, x);
                        result.AppendFormat(CultureInfo.InvariantCulture, "<Path Data=\"M {0},0 L {1},0 {1},{2} {0},{2} Z\" Fill=\"#000000\" />", x, end, barcodeHeight);
                        x = end;
                    }
                }
            }

            if (showText)
            {
                // A width equal to the module count lets centred text sit under the bars.
                var validTextBlock = new TextBlock {Text = content,Width = matrix.Width, TextAlignment = TextAlignment.Center };
                if (textOnly)
                {
                    // Text-only mode drops the fixed width so the text keeps its natural size; no
                    // bars were emitted above.
                    validTextBlock = new TextBlock { Text = content, TextAlignment = TextAlignment.Center };
                    glyphsInformation = XpsWriter.GenerateGlyphsFromTextBlock(validTextBlock);
                    // An invisible rectangle spanning the text's actual size.
                    result.AppendFormat(CultureInfo.InvariantCulture, "<Path Data=\"M 0,0 L {0},0 {0},{1} 0,{1} Z\" Opacity=\"0\"/>", validTextBlock.ActualWidth, validTextBlock.ActualHeight);
                }
                else
                {
                    // barcodeHeight is parsed only in this branch, where a non-numeric value
                    // throws FormatException.
                    var offset = Convert.ToDouble(barcodeHeight, CultureInfo.InvariantCulture);
                    Canvas.SetTop(validTextBlock, offset);
                    glyphsInformation = XpsWriter.GenerateGlyphsFromTextBlock(validTextBlock);
                    // The invisible rectangle covers bars and text together: matrix.Width wide,
                    // barcodeHeight plus the text height tall.
                    result.AppendFormat(CultureInfo.InvariantCulture, "<Path Data=\"M 0,0 L {0},0 {0},{1} 0,{1} Z\" Opacity=\"0\"/>", matrix.Width, validTextBlock.ActualHeight + offset);
                }
                result.Append(glyphsInformation.Item1);
            }
            result.Append("</Canvas>");
            // The canvas markup replaces Item1. Item2 and Item3 stay null when showText is false.
            glyphsInformation = new Tuple<string, Uri, Stream, int>(result.ToString(),glyphsInformation.Item2,glyphsInformation.Item3,0);
            return glyphsInformation;
        }

        /// <summary>
        /// Emits the bars alone as one black Path holding a closed rectangle per run, serialized
        /// with XamlWriterForGraphicElement. Canvas.Left/Top are set only when x or y differs from
        /// the literal "0"; other values are parsed with the invariant culture and throw if not
        /// numeric.
        /// </summary>
        public static string GetBarcodeDescription(string content, string barcodeHeight, string x, string y)
        {
            var result = new StringBuilder();
            var matrix = Encode(content);
            for (int i = 0; i < matrix.Width; i++)
            {
                if (matrix[i, 0])
                {
                    var end = GetEndX(matrix, i);
                    result.AppendFormat(CultureInfo.InvariantCulture, "M {0},0 L {1},0 {1},{2} {0},{2} Z ", i, end, barcodeHeight);
                    i = end;
                }
            }
            var path = new System.Windows.Shapes.Path { Data = Geometry.Parse(result.ToString()), Fill = new SolidColorBrush(Color.FromRgb(0, 0, 0)) };
            if (!x.Equals("0"))
                Canvas.SetLeft(path, double.Parse(x, CultureInfo.InvariantCulture));
            if (!y.Equals("0"))
                Canvas.SetTop(path, double.Parse(y, CultureInfo.InvariantCulture));
            
            return XamlWriterForGraphicElement.Save(path, string.Empty);
        }
        
        internal static BitMatrix Encode(string content)
        {
            var qrcode_writer = new BarcodeWriter ();
            // PureBarcode makes ZXing output only bars; any human-readable text is drawn
            // separately as glyphs.
            qrcode_writer.Format = BarcodeFormat.CODE_128;
            qrcode_writer.Options = new EncodingOptions
            {
                PureBarcode = true                
            };

            return qrcode_writer.Encode (content);
        }

        /// <summary>
        /// Returns the first column after currentPosX whose row-0 module is clear, or matrix.Width
        /// if the run reaches the edge. The result is the bar's exclusive right edge. Example:
        /// columns 3..5 set and 6 clear give GetEndX(3) = 6.
        /// </summary>
        private static int GetEndX(BitMatrix matrix, int currentPosX)
        {
            var x = currentPosX + 1;
            for (; x < matrix.Width; x++)
            {
                if (!matrix[x, 0])
                    break;
            }
            return x;
        }

        Tuple<string, Uri, Stream, int> IBarCodeCreator.GetBarcodeInPathes(string content, string offsetX, string offsetY, string barcodeHeight, string scale, bool showText, bool textOnly)
        {
            return GetBarcodeInPathes(content, offsetX, offsetY, barcodeHeight, scale, showText, textOnly);
        }

        /// <summary>
        /// Picks a layout from the parts present: bars with text, bars only, or text only. Null
        /// input returns null, and a description with neither part throws ArgumentNullException.
        /// offset is used only by the bars-and-text layout.
        /// </summary>
        public Tuple<string, Uri, Stream, int> GetBarcodeForXps(BarcodeDescription barcode, Size pageSize, double offset)
        {
            if (barcode == null)
            {
                return null;
            }

            var result = new StringBuilder();
            if (barcode.Barcode != null && barcode.TextBlock != null)
            {
                return GetCanvasFullBarcode(result, barcode, pageSize, offset);
            }
            if (barcode.Barcode != null && barcode.TextBlock == null)
            {
                return GetCanvasForPathOnlyBarcode(result, barcode, pageSize);
            }
            if (barcode.Barcode == null && barcode.TextBlock != null)
            {
                return GetCanvasForTextOnlyBarcode(result, barcode, pageSize);
            }
            throw new ArgumentNullException("barcode");
        }

        private Tuple<string, Uri, Stream, int> GetCanvasForTextOnlyBarcode(StringBuilder result,
            BarcodeDescription barcode, Size pageSize)
        {
            // Canvas.Left/Top are NaN when never set, so an unset position counts as 0. The
            // position then acts as an offset added to the alignment.
            var x = double.IsNaN(Canvas.GetLeft(barcode.TextBlock)) ? 0 : Canvas.GetLeft(barcode.TextBlock);
            var y = double.IsNaN(Canvas.GetTop(barcode.TextBlock)) ? 0 : Canvas.GetTop(barcode.TextBlock);

            var pathInformation = XpsWriter.GenerateGlyphsFromTextBlock(barcode.TextBlock);
            string glyphs;

            // Left and Stretch keep x. Center centres the text and adds x, and Right puts its
            // right edge at the page width plus x. Example: a page 800 wide, text 200 wide and x
            // 10 give 310 for Center and 610 for Right. DesiredSize reflects the last measure
            // pass.
            switch (barcode.HorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    x = ((pageSize.Width - barcode.TextBlock.DesiredSize.Width) / 2) + x;
                    break;
                case HorizontalAlignment.Right:
                    x = (pageSize.Width + x) - barcode.TextBlock.DesiredSize.Width;
                    break;
            }

            // The same rule applies vertically: Top and Stretch keep y, Center centres and adds y,
            // and Bottom aligns the text's bottom with the page height plus y.
            switch (barcode.VerticalAlignment)
            {
                case VerticalAlignment.Center:
                    y = ((pageSize.Height - barcode.TextBlock.DesiredSize.Height) / 2) + y;
                    break;
                case VerticalAlignment.Bottom:
                    y = (pageSize.Height + y) - barcode.TextBlock.DesiredSize.Height;
                    break;
            }

            result.AppendFormat(CultureInfo.InvariantCulture,
                "<Canvas Name=\"barcode\" RenderTransform=\"{2}, 0, 0, {2}, {0}, {1}\">",
                x.ToString(CultureInfo.InvariantCulture), y.ToString(CultureInfo.InvariantCulture), barcode.Scale);

            glyphs = pathInformation.Item1;
            // The glyph markup must parse as one element with a RenderTransform attribute. That
            // attribute is reset to identity so the enclosing canvas alone positions and scales
            // the text.
            var element = XElement.Parse(glyphs);
            element.Attribute("RenderTransform").Value = "1, 0, 0, 1, 0, 0";
            glyphs = element.ToString();
            result.Append(glyphs);

            result.Append("</Canvas>");
            pathInformation = new Tuple<string, Uri, Stream, int>(result.ToString(), pathInformation.Item2,
                pathInformation.Item3, 0);
            return pathInformation;
        }

        private Tuple<string, Uri, Stream, int> GetCanvasForPathOnlyBarcode(StringBuilder result,
            BarcodeDescription barcode, Size pageSize)
        {
            var x = double.IsNaN(Canvas.GetLeft(barcode.Barcode)) ? 0 : Canvas.GetLeft(barcode.Barcode);
            var y = double.IsNaN(Canvas.GetTop(barcode.Barcode)) ? 0 : Canvas.GetTop(barcode.Barcode);

            // The geometry's right and bottom bound edges serve as the bars' size for alignment.
            switch (barcode.HorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    x = ((pageSize.Width - barcode.Barcode.Data.Bounds.BottomRight.X) / 2) + x;
                    break;
                case HorizontalAlignment.Right:
                    x = (pageSize.Width + x) - barcode.Barcode.Data.Bounds.BottomRight.X;
                    break;
            }

            switch (barcode.VerticalAlignment)
            {
                case VerticalAlignment.Center:
                    y = ((pageSize.Height - barcode.Barcode.Data.Bounds.BottomRight.Y) / 2) + y;
                    break;
                case VerticalAlignment.Bottom:
                    y = (pageSize.Height + y) - barcode.Barcode.Data.Bounds.BottomRight.Y;
                    break;
            }

            result.AppendFormat(CultureInfo.InvariantCulture,
                "<Canvas Name=\"barcode\" RenderTransform=\"{2}, 0, 0, {2}, {0}, {1}\">",
                x.ToString(CultureInfo.InvariantCulture), y.ToString(CultureInfo.InvariantCulture), barcode.Scale);
            result.AppendFormat(CultureInfo.InvariantCulture, "<Path Data=\"{0}\" Fill=\"#000000\" />",
                barcode.Barcode.Data);
            // An invisible rectangle runs from the origin to the bars' right and bottom edges. No
            // glyphs are made, so Uri and Stream are null.
            result.AppendFormat(CultureInfo.InvariantCulture,
                "<Path Data=\"M 0,0 L {0},0 {0},{1} 0,{1} Z\" Opacity=\"0\"/>",
                barcode.Barcode.Data.Bounds.TopRight.X, barcode.Barcode.Data.Bounds.Bottom);

            result.Append("</Canvas>");
            return new Tuple<string, Uri, Stream, int>(result.ToString(), null, null, 0);
        }

        private Tuple<string, Uri, Stream, int> GetCanvasFullBarcode(StringBuilder result, BarcodeDescription barcode,
            Size pageSize, double offset)
        {
            var x = double.IsNaN(Canvas.GetLeft(barcode.Barcode)) ? 0 : Canvas.GetLeft(barcode.Barcode);
            var y = double.IsNaN(Canvas.GetTop(barcode.Barcode)) ? 0 : Canvas.GetTop(barcode.Barcode);
            
            // offset is added before alignment, so with Center or Bottom it still shifts the
            // computed position. Alignment below counts only the bars, not the caption under them.
            y += offset;

            Tuple<string, Uri, Stream, int> pathInformation;
            double glyphsLeft;

            string glyphs;
            double pathWidth, textWidth;

            switch (barcode.HorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    x = ((pageSize.Width - barcode.Barcode.Data.Bounds.BottomRight.X) / 2) + x;
                    break;
                case HorizontalAlignment.Right:
                    x = pageSize.Width + x - barcode.Barcode.Data.Bounds.BottomRight.X;
                    break;   
            }

            switch (barcode.VerticalAlignment)
            {
                case VerticalAlignment.Center:
                    y = ((pageSize.Height - barcode.Barcode.Data.Bounds.BottomRight.Y) / 2) + y;
                    break;
                case VerticalAlignment.Bottom:
                    y = pageSize.Height + y - barcode.Barcode.Data.Bounds.BottomRight.Y;
                    break;
            }

            result.AppendFormat(CultureInfo.InvariantCulture,
                "<Canvas Name=\"barcode\" RenderTransform=\"{2}, 0, 0, {2}, {0}, {1}\">",
                x.ToString(CultureInfo.InvariantCulture), y.ToString(CultureInfo.InvariantCulture), barcode.Scale);
            result.AppendFormat(CultureInfo.InvariantCulture, "<Path Data=\"{0}\" Fill=\"#000000\" />", barcode.Barcode.Data);

            pathInformation = XpsWriter.GenerateGlyphsFromTextBlock(barcode.TextBlock);
            pathWidth = barcode.Barcode.Data.Bounds.TopRight.X;
            // The invisible rectangle spans the bars' width and their bottom plus the text height,
            // covering bars and caption.
            var pathBottom = barcode.Barcode.Data.Bounds.Bottom + barcode.TextBlock.ActualHeight;
            
            result.AppendFormat(CultureInfo.InvariantCulture,
                "<Path Data=\"M 0,0 L {0},0 {0},{1} 0,{1} Z\" Opacity=\"0\"/>", pathWidth, pathBottom);

            glyphs = pathInformation.Item1;
            textWidth = barcode.TextBlock.ActualWidth;
            // Centres the caption under the bars. Example: bars 200 wide and text 120 wide give
            // 40. Text wider than the bars gets a negative left and overhangs both sides.
            glyphsLeft = (barcode.Barcode.Data.Bounds.TopRight.X - textWidth) / 2;
            
            var element = XElement.Parse(glyphs);
            // The glyphs are translated to glyphsLeft and to the bars' bottom edge, just beneath
            // them.
            element.Attribute("RenderTransform").Value =
                string.Format(CultureInfo.InvariantCulture, "1, 0, 0, 1, {0}, {1}", glyphsLeft, barcode.Barcode.Data.Bounds.Bottom);
            glyphs = element.ToString();
            result.Append(glyphs);
            result.Append("</Canvas>");

            pathInformation = new Tuple<string, Uri, Stream, int>(result.ToString(), pathInformation.Item2,
                pathInformation.Item3, 0);
            return pathInformation;
        }
    }
}
