/*
 * Stamps text labels and a barcode onto the pages of an XPS document held in a stream.
 * BarcodeLabelsMerger copies the source into memory, reads the page sizes from the source package,
 * and uses those sizes both to lay out text glyphs and to build one barcode per selected page. It
 * then hands the memory copy, the glyphs and the barcodes to the XPS writer, which returns the
 * result stream. The remaining types are event data for label and barcode results, a modifier that
 * only raises its events, shared attribute-name strings, and fixed-document description records.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using System.Linq;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    /// <summary>
    /// Each constructor sets only its own fields and leaves the rest null, so a handler can tell a
    /// failure (Exception set) from a result (Barcode and TextLabels set).
    /// </summary>
    public class BarcodeLabelsEventArgs : EventArgs
    {
        public readonly Exception Exception;
        public readonly string Barcode;
        public readonly string TextLabels;
        public readonly Dictionary<string, object> Values;
        public readonly List<INAttribute> Attributes;

        public BarcodeLabelsEventArgs(string textLabels, string barcode)
        {
            Barcode = barcode;
            TextLabels = textLabels;
        }

        public BarcodeLabelsEventArgs(string textLabels, string barcode, Dictionary<string, object> values, List<INAttribute> attributes)
        {
            Barcode = barcode;
            TextLabels = textLabels;
            Values = values;
            Attributes = attributes;
        }

        public BarcodeLabelsEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }

    public class BarcodeLabelsMerger : IBarcodeLabelsMerger
    {
        private readonly IXpsWriter _xpsWriter;
        private readonly IBarCodeCreator _barCodeCreator;

        public BarcodeLabelsMerger(IXpsWriter xpsWriter, IBarCodeCreator barCodeCreator)
        {
            _xpsWriter = xpsWriter;
            _barCodeCreator = barCodeCreator;
        }

        /// <summary>
        /// When both configurations are null or empty, the memory copy is returned with no package
        /// read and no writer call.
        /// </summary>
        public Stream Merge(Stream source, string textLabelConfiguration, string barcodeConfiguration, Dictionary<string, object> values, List<INAttribute> attributes, IProjectionsRepository repository)
        {
            var imageStream = IoUtils.CreateMemoryStream(source);

            if (string.IsNullOrEmpty(textLabelConfiguration)
                && string.IsNullOrEmpty(barcodeConfiguration))
                return imageStream;

            // Stays null when there is no text-label configuration and is passed to the writer as
            // null.
            List<Tuple<string, Uri, Stream, int>> textGlyphs = null;
            var sizes = new List<Size>();
            if (!string.IsNullOrEmpty(textLabelConfiguration)
                || !string.IsNullOrEmpty(barcodeConfiguration)
                )
            {
                // Page sizes come from the original source package, while the output is built from
                // the memory copy; the list has one size per page, in page order.
                var package = Package.Open(source);
                sizes = _xpsWriter.GetPagesSizes(package);
            }

            if (!string.IsNullOrEmpty(textLabelConfiguration))
                textGlyphs = _xpsWriter.GenerateGlyphsFromTextLabels(textLabelConfiguration, sizes, values, attributes, repository);

            BarcodeHolder barcodeHolder = null;
            if (!string.IsNullOrEmpty(barcodeConfiguration))
            {
                var barcodeDescr = XpsTools.GetBarcode(barcodeConfiguration);

                // A zero horizontal margin is passed to the barcode creator for every page.
                const double marginX = 0;
                var barcodes = new List<BarcodeOnPage>();
                var pageNumber = 0;
                // The parsed page order uses 1-based page numbers, which is why the loop tests
                // pageNumber + 1. For example, with three pages and a range that selects only page
                // 2, only index 1 gets a barcode.
                var pagesPrintOrder = PagesPrintOrder.Parse(barcodeDescr.PageRange, sizes.Count, 1);
                foreach (var size in sizes)
                {
                    // A skipped page still advances pageNumber, so Page keeps matching the index
                    // into sizes.
                    if (!pagesPrintOrder.Contains(pageNumber + 1))
                    {
                        pageNumber++;
                        continue;
                    }

                    // The returned tuple holds the definition in Item1, the image URI in Item2 and
                    // the image stream in Item3. Each barcode is sized for its own page.
                    var barcodeData = _barCodeCreator.GetBarcodeForXps(barcodeDescr, size, marginX);
                    var oneBarcode = new BarcodeOnPage
                    {
                        Definition = barcodeData.Item1,
                        Stream = barcodeData.Item3,
                        Uri = barcodeData.Item2,
                        Page = pageNumber
                    };
                    barcodes.Add(oneBarcode);
                    pageNumber++;
                }
                // If the range selects no page, barcodeHolder stays null, in the same way as the
                // text glyphs.
                if (barcodes.Any())
                {
                    // The alignment is fixed at top-left, and only the rotation angle comes from
                    // the barcode description.
                    barcodeHolder = new BarcodeHolder
                    {
                        Barcodes = barcodes,
                        VerticalAlignment = VerticalAlignment.Top,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Angle = barcodeDescr.Angle
                    };
                }
            }

            return _xpsWriter.AddTextLabelsAndBarcode(imageStream, textGlyphs, barcodeHolder);
        }
    }

    /// <summary>
    /// Every argument is ignored. Apply does nothing, the two save methods raise
    /// BarcodeLabelsChanged, and MoveBarcodeLabel raises BarcodeLabelsMoved, all with empty event
    /// args. The null-conditional invoke lets the events fire safely when no handler is attached.
    /// </summary>
    public class BarcodeLabelsModifierStub : IBarcodeLabelsModifier
    {
        public event EventHandler BarcodeLabelsChanged;
        public event EventHandler BarcodeLabelsMoved;
        public void Apply(object builder)
        {
        }

        public void SaveLabels(TextLabelList textLabelList)
        {
            BarcodeLabelsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SaveBarcode(string barcodeTextDescription)
        {
            BarcodeLabelsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void MoveBarcodeLabel(TextLabelList textLabelsDescription, string barcodeTextDescription)
        {
            BarcodeLabelsMoved?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Attribute names and property-name strings, grouped as constants so every use shares the same
    /// spelling.
    /// </summary>
    public class Constants
    {
        public const string TEXT_LABEL_ATTRIBUTE_NAME = "text_label";

        public const string BAR_CODE_ATTRIBUTE_NAME = "barcode";

        public const string TEXT_LABEL_PAGE_RANGE = "PageRange";

        public const string HIDE_IF_EMPTY_VALUE_ATTRIBUTE = "HideIfEmptyValue";

        public const string TEXT_WRAP = "TextWrapping";

        public const string TEXT = "Text";

        public const string TEXT_ALIGNMENT = "TextAlignment";

        public const string FONT_SIZE = "FontSize";

        public const string FONT_FAMILY = "FontFamily";

        public const string FLOATING_ATTRIBUTE = "Floating";

        public const string ANGLE_ATTRIBUTE = "Angle";

        public const string SCALE_ATTRIBUTE = "Scale";

        public const string TEXT_ONLY_ATRRIBUTE = "TextOnly";

        public const string SHOW_TEXT_ATTRIBUTE = "ShowText";

        public const string KEEP_WITHIN_PAGE_BOUNDS_ATTRIBUTE = "KeepWithinPageBounds";

        public const string OFFSET_X = "OffsetX";

        public const string OFFSET_Y = "OffsetY";

        public const string WIDTH = "Width";

        public const string HEIGHT = "Height";

        public const string HORIZONTAL_ALIGNMENT = "HorizontalAlignment";

        public const string VERTICAL_ALIGNMENT = "VerticalAlignment";

        public const string TEXT_BLOCK = "TextBlock";

        public const string CANVAS_LEFT = "Canvas.Left";

        public const string CANVAS_RIGHT = "Canvas.Right";

        public const string CANVAS_BOTTOM = "Canvas.Bottom";

        public const string CANVAS_TOP = "Canvas.Top";

        public const string CANVAS_CENTER_X = "Canvas.Center.X";

        public const string CANVAS_CENTER_Y = "Canvas.Center.Y";
    }

    public class FixedDocInfo
    {
        public List<FixedDocContent> FixedDocContents;        
    }

    /// <summary>
    /// A named part of a fixed document, with its page numbers and free-text metadata and
    /// description. It is marked serializable, unlike the FixedDocInfo list that contains it.
    /// </summary>
    [Serializable]
    public class FixedDocContent
    {
        public string Name;
        public List<int> Pages;
        public string Metadata;
        public string Description;
    }
}
