/*
 * Builds barcode-label event data for an object type that may not exist yet: text-label markup and
 * barcode markup taken from the type's XPS label configuration, the supplied attribute values, and
 * the type's non-service attributes. Load does all of this inside a dispatcher Invoke and returns
 * the result. LoadAsync wraps Load, turns any exception into failure event args and raises
 * OnLoaded. When a saved BarcodeLabelContent is supplied, its positions are merged over the
 * configured text labels and barcode. With no object type, both markups are empty strings and the
 * attribute list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.Client.Xps.Barcode
{
    class CreateModelBarcodeLabelsImporter : IBarcodeLabelImporter
    {
        /// <summary>
        /// Stays null when the four-argument constructor is used, so GetTextBlocks and GetBarcode
        /// return the configured markup unchanged.
        /// </summary>
        private readonly BarcodeLabelContent _barcodeLabelContent;
        public System.EventHandler<BarcodeLabelsEventArgs> OnLoaded { get; set; }
        private readonly INType _objectType;
        private readonly IReadOnlyDictionary<string, DValue> _values;
        private readonly string _documentLink;
        private readonly IContextThreadDispatcher _dispatcher;

        public CreateModelBarcodeLabelsImporter(INType objectType, IReadOnlyDictionary<string, DValue> values, string documentLink, IContextThreadDispatcher dispatcher)
        {
            _objectType = objectType;
            _values = values;
            _documentLink = documentLink;
            _dispatcher = dispatcher;
        }

        public CreateModelBarcodeLabelsImporter(INType objectType, IReadOnlyDictionary<string, DValue> values, string documentLink, BarcodeLabelContent barcodeLabelContent, IContextThreadDispatcher dispatcher)
            : this(objectType, values, documentLink, dispatcher)
        {
            _barcodeLabelContent = barcodeLabelContent;
        }

        public BarcodeLabelsEventArgs Load(System.IO.Packaging.Package package = null)
        {
            BarcodeLabelsEventArgs result = null;
            // The returned value is whatever the delegate assigned to result; it stays null if the
            // delegate did not run before Invoke returned.
            _dispatcher.Invoke(() =>
            {
                if (_objectType != null)
                {
                    result = new BarcodeLabelsEventArgs(GetTextBlocks(),
                        GetBarcode(),
                        _values.ToDictionary(v => v.Key, v => v.Value.Value),
                        _objectType.Attributes.Where(a => !a.IsService).ToList());
                    return;
                }

                // No object type: GetTextBlocks and GetBarcode both return empty strings here, and
                // no attributes are listed.
                result = new BarcodeLabelsEventArgs(GetTextBlocks(), GetBarcode(), _values.ToDictionary(v => v.Key, v => v.Value.Value),
                    new List<INAttribute>());
            });

            return result;
        }

        /// <summary>
        /// Load is called directly, so the handler is raised on the calling thread after loading
        /// finishes; an exception from Load does not propagate but becomes the event args.
        /// </summary>
        public void LoadAsync(XpsRender.Tools.DocumentContext context)
        {
            BarcodeLabelsEventArgs eventArgs;
            try
            {
                eventArgs = Load();
            }
            catch (System.Exception e)
            {
                eventArgs = new BarcodeLabelsEventArgs(e);
            }

            // Without subscribers the loaded args are dropped.
            if (OnLoaded != null)
                OnLoaded(this, eventArgs);
        }

        private string GetTextBlocks()
        {
            if (_objectType == null)
                return string.Empty;

            var labels = XpsLabelsConfigurationManager.GetXpsLabelsConfiguration(_objectType).TextLabels;

            if (!labels.Any())
                return string.Empty;

            // Saved labels are used only when they serialize to a non-empty string; otherwise the
            // configured labels are kept.
            if (_barcodeLabelContent != null && !string.IsNullOrEmpty(BarcodeLabelsDrawer.TextLabelListToString(_barcodeLabelContent.TextLabelsDescription)))
            {
                try
                {
                    // The configured labels are passed to the saved list's SetTextLabelsOffsets,
                    // and the saved list then replaces them; if that throws, the configured labels
                    // are serialized instead.
                    _barcodeLabelContent.TextLabelsDescription.SetTextLabelsOffsets(labels);
                    labels = _barcodeLabelContent.TextLabelsDescription;
                }
                catch (System.Exception)
                {
                    return BarcodeLabelsDrawer.TextLabelListToString(labels);
                }
            }

            return BarcodeLabelsDrawer.TextLabelListToString(labels);
        }

        private string GetBarcode()
        {
            if (_objectType == null)
                return string.Empty;

            var xElementBarcode = XpsLabelsConfigurationManager.GetXpsLabelsConfiguration(_objectType).Barcode;
            if (xElementBarcode == null)
                return string.Empty;

            // Barcode markup is generated from the configuration element and the document link;
            // any saved description is merged over it below.
            var result = XpsWriter.GetBarcode(xElementBarcode, _documentLink);

            if (_barcodeLabelContent != null && !string.IsNullOrEmpty(_barcodeLabelContent.BarcodeDescription))
            {
                var offsets = XpsTools.GetOffsetsOfBarcode(_barcodeLabelContent.BarcodeDescription);
                // Both offset strings are parsed with the invariant culture, so "12.5" reads the
                // same on any locale; a non-numeric string throws FormatException, which only
                // LoadAsync catches.
                var input = XpsTools.SetOffsetsToBarcode(result, double.Parse(offsets.Item1, System.Globalization.CultureInfo.InvariantCulture),
                    double.Parse(offsets.Item2, System.Globalization.CultureInfo.InvariantCulture));
                var resultXml =
                    XElement.Parse(_barcodeLabelContent
                        .BarcodeDescription); //xml которые были сохранены, хранится offset'ы, но не все его аттрибуты
                var edit = XElement.Parse(input);
                // ReplaceAttributes drops every attribute of the regenerated element and copies
                // the saved element's attributes, so attributes come from the saved XML while
                // child content comes from the regenerated markup.
                edit.ReplaceAttributes(resultXml.Attributes());
                return edit.ToString();
            }

            return result;
        }
    }
}
