/*
 * Stores text labels, a barcode and graphic-layer elements as parts inside a package that already
 * exists in a stream, and reads label and barcode text back. WriteLabel and WriteBarcode both hand
 * their text to WriteFloatingElement, each with its own fixed relationship type, part name and
 * content type; ReadLabel and ReadBarcode pass the same triples to ReadFloatingElement, so reads
 * find what the writes stored. Barcode text is stored as given, while label text is split into
 * labels, formatted with object attribute values and filtered first. WriteGraphicLayer writes each
 * element's content into its own part and then one XML part that serializes the whole element
 * list.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public class FloatingElementsReaderWriter : IFloatingElementsReaderWriter
    {
        #region Public methods

        public void WriteLabel(Stream outStream, string label, Dictionary<string, object> attributes, INType objectType, IProjectionsRepository repository)
        {
            WriteFloatingElement(outStream, label, attributes, "urn:uuid:C955F1AE-C128-444C-BC17-460757C302C9", "/TextLabels.xml", "application/x-welletec.textlabels+xml", objectType, repository);
        }

        public void WriteBarcode(Stream outStream, string barcode, Dictionary<string, object> attributes, INType objectType, IProjectionsRepository repository)
        {
            WriteFloatingElement(outStream, barcode, attributes, "urn:uuid:710D8FDD-942A-422F-8C5F-BC5D614AE45B", "/Barcode.xml", "application/x-welletec.barcode+xml", objectType, repository);
        }

        /// <summary>
        /// Returns the stored label text exactly as written, or an empty string when the package
        /// has no such part.
        /// </summary>
        public string ReadLabel(Package package)
        {
            return ReadFloatingElement(package, "urn:uuid:C955F1AE-C128-444C-BC17-460757C302C9", "/TextLabels.xml", "application/x-welletec.textlabels+xml");
        }

        public string ReadBarcode(Package package)
        {
            return ReadFloatingElement(package, "urn:uuid:710D8FDD-942A-422F-8C5F-BC5D614AE45B", "/Barcode.xml", "application/x-welletec.barcode+xml");
        }

        /// <summary>
        /// Writes nothing at all for an empty list; otherwise all content parts are written before
        /// the XML part that lists the elements.
        /// </summary>
        public void WriteGraphicLayer(Stream outStream, IList<GraphicLayerElement> floatingGraphicElements)
        {
            // Returning here means the package is never opened, so outStream is left untouched.
            if (!floatingGraphicElements.Any()) return;

            // FileMode.Open requires outStream to already hold a package; disposing the package at
            // the end of the block saves the new parts into outStream.
            using (var package = Package.Open(outStream, FileMode.Open, FileAccess.ReadWrite))
            {
                GraphicLayerXpsPackagingStrategy packagingStrategy = new GraphicLayerXpsPackagingStrategy(package);

                foreach (var element in floatingGraphicElements.ToList())
                {
                    // Each element gets its own part, located by its ContentType and ContentId and
                    // opened in create mode.
                    using (var stream = packagingStrategy.GetPackageStream(element.ContentType, element.ContentId, isCreateMode: true))
                    {
                        element.GraphicLayerElementContent.GetStream().CopyTo(stream);
                    }
                }

                using (var stream = XpsTools.GetStreamInPackage(package, "urn:uuid:A7CF14F5-317C-4AFF-888B-86B2EC3B1890", "/graphicLayerElement.xml", "application/x-welletec.graphicLayerElement+xml", true))
                {
                    var xmlSerializer = new XmlSerializer(typeof(GraphicLayerElementSaveObj));
                    // The serializer receives a new list that holds the same element objects as
                    // the argument.
                    xmlSerializer.Serialize(stream, new GraphicLayerElementSaveObj { GraphicLayerElements = new List<GraphicLayerElement>(floatingGraphicElements) });
                }

            }
        }

        #endregion

        #region Private methods

        private static void WriteFloatingElement(Stream outStream, string floatingElement, Dictionary<string, object> attributes, string relsType, string dataFile, string contentType, INType objectType, IProjectionsRepository repository)
        {
            // Null or empty text writes nothing and leaves the package unopened.
            if (string.IsNullOrEmpty(floatingElement)) return;

            using (var package = Package.Open(outStream, FileMode.Open, FileAccess.ReadWrite))
            {
                var stream = XpsTools.GetStreamInPackage(package, relsType, dataFile, contentType, true);
                // Only the label relationship type takes the formatting path; any other kind, such
                // as the barcode, is written verbatim in the else branch.
                if (relsType == "urn:uuid:C955F1AE-C128-444C-BC17-460757C302C9")
                {
                    var textLabelList = new TextLabelList(floatingElement);
                    var textLabelListWithout0 = new TextLabelList();
                    foreach (var textLabel in textLabelList)
                    {
                        // Values are resolved per label because each label's HideIfEmptyValue flag
                        // is passed along with the object type's attributes.
                        var attrValues = XpsWriter.GetAttributesValues(objectType.Attributes, attributes, textLabel.HideIfEmptyValue, repository);
                        var formattedLabel = DictionaryStringFormatterEx.Format(textLabel.TextLabelXElement.ToString(), attrValues);
                        // A label is dropped when some attribute value starts with the deferred
                        // numerator marker and that marker is still present in the formatted label
                        // text.
                        if (attrValues.Any(e => e.Value != null && e.Value.ToString().StartsWith(NumeratorDescription.Deferred)) && formattedLabel.Contains(NumeratorDescription.Deferred))
                        {
                            continue;
                        }
                        var textLabelAfterStringFormat = new TextLabel(formattedLabel);
                        // A label that is blank after trimming is dropped only when it opts in
                        // with HideIfEmptyValue; blank labels without the flag are kept.
                        if (string.IsNullOrEmpty(textLabelAfterStringFormat.Value.Trim()) && textLabel.HideIfEmptyValue)
                        {
                            continue;
                        }

                        textLabelListWithout0.Add(new TextLabel(formattedLabel));
                    }

                    // When every label has been dropped, nothing is written to the part stream.
                    if (textLabelListWithout0.Any())
                    {
                        WriteContentToStream(stream, BarcodeLabelsDrawer.TextLabelListToString(textLabelListWithout0));
                    }
                }
                else
                {
                    WriteContentToStream(stream, floatingElement);
                }
            }
        }

        /// <summary>
        /// Checks that the part exists before opening it, and returns an empty string both when it
        /// is absent and when no stream comes back.
        /// </summary>
        private static string ReadFloatingElement(Package package, string relsType, string dataFile, string contentType)
        {
            if (!XpsTools.IsDataFileExist(package, relsType, dataFile, contentType))
                return string.Empty;

            using (var stream = XpsTools.GetStreamInPackage(package, relsType, dataFile, contentType, false))
            {
                if (stream == null)
                    return string.Empty;

                using (var streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Disposing the writer also closes the part stream it wraps; a StreamWriter built this way
        /// writes UTF-8.
        /// </summary>
        private static void WriteContentToStream(Stream stream, string content)
        {
            using (var streamWriter = new StreamWriter(stream))
            {
                streamWriter.Write(content);
                streamWriter.Flush();
            }
        }

        #endregion
    }
}
