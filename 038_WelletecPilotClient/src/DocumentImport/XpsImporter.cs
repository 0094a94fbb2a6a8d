/*
 * Pulls embedded data out of XPS packages and writes labels into them. ExtractDocument copies the
 * source stream into memory and opens it as a read-write package. It then removes three kinds of
 * content: annotations (from the annotation store and a separate annotations part, with messages
 * folded into their text), graphic-layer elements, and signature request definitions. The removed
 * items are returned through out parameters, and the document info is rewrapped around the
 * modified copy. The Add methods then write those items onto an object change.
 * GetDocumentWithBarcodeAndTextLabels works the other way: it builds a barcode and text-label
 * glyphs from the object type's attributes and adds them to the file unless canvases for them
 * already exist.
 */
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Client.Barcode;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows.Annotations;
using System.Xml.Linq;
using AnnotationSerializers = Welletec.Pilot.Common.Annotations.AnnotationSerializers;

namespace Welletec.Pilot.Client.DocumentImport
{
    /// <summary>
    /// Holds the context, its repository and the dispatcher; the repository supplies the remark
    /// type and current person used when converting annotations.
    /// </summary>
    public class XpsImporter : IXpsImporter
    {
        private readonly IContextWrapper _context;
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;

        public XpsImporter(IContextThreadDispatcher dispatcher, IContextWrapper context)
        {
            _context = context;
            _repository = context.GetRepository();
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// The source stream is only read; all edits go to the in-memory copy. Each of the three
        /// extract steps deletes its parts from the package, so the returned copy no longer carries
        /// that content.
        /// </summary>
        public IDocumentInfo ExtractDocument(IDocumentInfo documentInfo, out IList<DAnnotation> deletedFromFileAnnotations, out IList<GraphicLayerElement> deletedGraphicLayerElements, out IList<DSignatureRequest> deletedRequests)
        {
            using (var stream = documentInfo.GetStream())
            {
                var tempStream = stream.CreateMemoryStream();
                // Runs on the copy before the package is opened, so the package opened below
                // already reflects this preparation.
                XpsSignatureHelper.PrepareForSignatureDefinitions(tempStream);
                // Disposing the package at the end of this block flushes its deletions into
                // tempStream, which has to happen before the stream is handed out.
                using (var package = Package.Open(tempStream, FileMode.Open, FileAccess.ReadWrite))
                {
                    //extract annotations
                    ExtractAnnotationsAndMessages(out deletedFromFileAnnotations, package);
                    //extract record blank
                    ExtractGraphicLayerElements(out deletedGraphicLayerElements, package, _dispatcher);
                    //extract definitions
                    ExtractDefinitions(out deletedRequests, package);
                }
                // tempStream is not disposed here; the returned info's getter hands out that same
                // modified stream.
                return new DocumentInfo(documentInfo, () => tempStream);
            }
        }

        /// <summary>
        /// Reads the annotations part and deserializes it. When the part is missing, an empty
        /// DAnnotations is returned instead of null, so callers can use Annotations directly.
        /// </summary>
        public static DAnnotations GetDAnnotations(Package package)
        {
            using (var annotationStream = XpsTools.GetStreamInPackage(package, "urn:uuid:DBE44560-FCCE-4CD9-B5E7-3253FED110B5", "/DAnnotations.xml", "application/x-welletec.dannotations+xml", false))
            {
                if (annotationStream == null)
                    return new DAnnotations();
                return DAnnotations.Deserialize(annotationStream);
            }
        }

        private static void ExtractGraphicLayerElements(out IList<GraphicLayerElement> deletedGraphicLayerElements, Package package, IContextThreadDispatcher dispatcher)
        {
            XpsTools.DeleteGraphicLayerElements(package, dispatcher, out deletedGraphicLayerElements);
        }

        /// <summary>
        /// Each extracted request receives a new id from SignatureUtils.NewSpotId and a PositionId
        /// of -1 before being returned. The definitions part and its relationship are then removed
        /// from the package.
        /// </summary>
        private static void ExtractDefinitions(out IList<DSignatureRequest> deletedRequests, Package package)
        {
            deletedRequests = XpsSignatureSettings.GetAdditionalRequests(package);
            foreach (var definition in deletedRequests)
            {
                definition.Id = SignatureUtils.NewSpotId();
                definition.PositionId = -1;
            }
            package.DeletePartAndRelationship("/Definitions.xml", "urn:uuid:B67953FC-E7D6-4CC6-8B85-F885501E2425");
        }

        /// <summary>
        /// Collects store annotations first and the annotations-part entries after them into one
        /// list. With clearPackage false the package is read but not changed, so a caller can
        /// inspect annotations without stripping them.
        /// </summary>
        public void ExtractAnnotationsAndMessages(out IList<DAnnotation> annotations, Package package, bool clearPackage = true)
        {
            annotations = GetObsoletedAnnotations(package, clearPackage);

            var dAnnotations = GetDAnnotations(package);
            annotations = annotations.Concat(dAnnotations.Annotations).ToList();
            if (clearPackage)
                package.DeletePartAndRelationship("/DAnnotations.xml", "urn:uuid:DBE44560-FCCE-4CD9-B5E7-3253FED110B5");

            // Runs after the list is complete, so an annotation from either source can receive
            // message text.
            foreach (var annotation in annotations)
            {
                SetImpotedMessage(annotation, package, clearPackage);
            }
        }

        /// <summary>
        /// Annotations that already carry message text are left alone. Others get the messages part
        /// flattened into one string, and the part is removed when clearPackage is set.
        /// </summary>
        private void SetImpotedMessage(DAnnotation annotation, Package package, bool clearPackage)
        {
            if (!string.IsNullOrEmpty(annotation.MessageText))
                return;
            var dAnnotationMessagesExist = package.IsDataFileExist("urn:uuid:46AD7525-2E6C-4172-99CA-D2CC7F387BCD", "/AnnotationMessages.xml", "application/x-welletec.annotationmessages+xml");
            var messages = new List<DAnnotationMessage>();

            if (dAnnotationMessagesExist)
            {
                using (var annotationStream = XpsTools.GetStreamInPackage(package, "urn:uuid:46AD7525-2E6C-4172-99CA-D2CC7F387BCD", "/AnnotationMessages.xml", "application/x-welletec.annotationmessages+xml", false))
                {
                    messages = AnnotationMessages.Deserialize(annotationStream).Messages;
                }
                if (clearPackage)
                    package.DeletePartAndRelationship("/AnnotationMessages.xml", "urn:uuid:46AD7525-2E6C-4172-99CA-D2CC7F387BCD");
            }

            // Each message becomes author, newline, text and a blank line; TrimEnd drops the
            // trailing newlines. For messages (A, "hi") and (B, "ok") the result is A, hi, a blank
            // line, B, ok on separate lines. With no messages the text stays empty.
            var text = string.Empty;
            foreach (var message in messages)
            {
                text = text + message.Author + Environment.NewLine + message.Text + Environment.NewLine + Environment.NewLine;
            }
            annotation.MessageText = PrepareText(text.TrimEnd());
        }

        /// <summary>
        /// Keeps only the last 10000 characters. For a 12000-character text, Substring(2000, 10000)
        /// keeps characters 2000 to 11999, so the messages at the end survive.
        /// </summary>
        private string PrepareText(string annotationMessageText)
        {
            return annotationMessageText.Length > 10000 ? annotationMessageText.Substring(annotationMessageText.Length - 10000, 10000) : annotationMessageText;
        }

        /// <summary>
        /// Reads the annotation store inside ThreadUtils.DoInSTAThread; the result list is assigned
        /// in that callback and returned afterwards.
        /// </summary>
        private IList<DAnnotation> GetObsoletedAnnotations(Package package, bool clearPackage)
        {
            IList<DAnnotation> deletedFromFileAnnotations = new List<DAnnotation>();
            ThreadUtils.DoInSTAThread(() =>
            {
                using (var store = AnnotationsStore.GetStreamStoreAnnotations(package))
                {
                    var annotations = store.GetAnnotations();
                    // Each store annotation is converted into a doc_remark container, marked with
                    // a value computed from the current person's display name. First throws if the
                    // container has no text attribute. Author is null when the annotation lists
                    // none, and CreationDate uses the round-trip "o" format.
                    deletedFromFileAnnotations = annotations.Select(x =>
                    {
                        var type = _repository.GetType("doc_remark");
                        var container = x.ConvertToContainer(type.Id, BaseAnnotationProxy.CalcUserMark(_repository.CurrentPerson().DisplayName));

                        return new DAnnotation
                        {
                            TypeName = type.Name,
                            Annotation = AnnotationSerializers.SerializeToString(new List<AnnotationContainer> { container.Annotation }),
                            AnnotationText = (string)container.Attributes.First(a => a.Key == "text").Value.DValue, // doc_remark text attribute
                            Author = x.Authors.FirstOrDefault(),
                            CreationDate = x.CreationTime.ToString("o")
                        };
                    }).ToList();

                    // ToList above runs every conversion before any annotation is deleted from the
                    // store; Flush then writes the deletions back into the package.
                    if (clearPackage)
                    {
                        foreach (var annotation in annotations)
                            store.DeleteAnnotation(annotation.Id);
                        store.Flush();
                    }
                }
            });
            return deletedFromFileAnnotations;
        }

        /// <summary>
        /// Returns the input unchanged when the object has no type or nothing needs adding. The
        /// text label comes from formatting the text_label attribute's configuration with the
        /// attribute values. The barcode comes from the barcode attribute's configuration parsed as
        /// XML.
        /// </summary>
        public IDocumentInfo GetDocumentWithBarcodeAndTextLabels(IDocumentInfo documentInfo, IDocumentVisibleAttributes documentAttributes, IXpsWriter xpsWriter, IBarCodeCreator barCodeCreator)
        {
            if (documentAttributes.ObjectType == null)
                return documentInfo;
            var textLabelTypeAttribute = documentAttributes.ObjectType.Attributes.FirstOrDefault(a => a.Name.Equals("text_label"));
            var barcodeTypeAttribute = documentAttributes.ObjectType.Attributes.FirstOrDefault(a => a.Name.Equals("barcode"));
            using (var file = documentInfo.GetStream())
            {
                var textLabel = string.Empty;
                XElement barCodeConfiguration = null;
                if (textLabelTypeAttribute != null)
                    textLabel = Welletec.Pilot.Core.DictionaryStringFormatterEx.Format(textLabelTypeAttribute.Configuration, documentAttributes.AttributeValues, true);
                if (barcodeTypeAttribute != null)
                    barCodeConfiguration = barcodeTypeAttribute.Configuration.TryParseXml();

                BarcodeHolder barCode = null;
                if (barCodeConfiguration != null)
                {
                    // A barcode is built only if the file has no canvas named barcode yet; its
                    // encoded link comes from the document guid and version time.
                    if (!XpsWriter.HasCanvasWithName(file, "barcode"))
                    {
                        var encodedDocumentLink = Base64.EncodeDocumentLink(documentAttributes.Guid, documentAttributes.VersionTime);
                        barCode = GetBarCodeHolder(barCodeConfiguration, barCodeCreator, encodedDocumentLink);
                    }
                }

                List<Tuple<string, Uri, Stream, int>> textLabelsPathes = null;
                if (!string.IsNullOrEmpty(textLabel))
                {
                    // Likewise, text-label glyphs are generated only when no text_label canvas
                    // exists. They are sized to the pages read from a read-only package over the
                    // same stream.
                    if (!XpsWriter.HasCanvasWithName(file, "text_label"))
                    {
                        XpsWriter.GetFirstPageSizeS(file);
                        var xpsDocument = Package.Open(file, FileMode.Open, FileAccess.Read);
                        textLabelsPathes = xpsWriter.GenerateGlyphsFromTextLabels(textLabel, xpsWriter.GetPagesSizes(xpsDocument));
                    }
                }

                // Both pieces were skipped or unavailable, so there is nothing to write and the
                // original info is returned.
                if (barCode == null && textLabelsPathes == null)
                    return documentInfo;
                // The writer combines the file with whichever of the labels and barcode are
                // non-null, and the new info serves the resulting stream.
                var resultStream = xpsWriter.AddTextLabelsAndBarcode(file, textLabelsPathes, barCode);
                return new Welletec.Pilot.DataModifier.DocumentInfo(documentInfo, () => resultStream);
            }
        }
        
        /// <summary>
        /// Delegates persistence of the annotations for the given document to
        /// XpsRenderAnnotationsModifier.SaveToDb.
        /// </summary>
        public void AddAnnotationsToObject(IList<DAnnotation> annotations, IModifier modifier, IProjectionsRepository repository, INObject document)
        {
            XpsRenderAnnotationsModifier.SaveToDb(annotations, document, modifier, repository);
        }

        /// <summary>
        /// A null list yields an empty result. Each element is attached as two files, its
        /// serialized form and its content, and only elements that were attached appear in the
        /// returned list.
        /// </summary>
        public IList<GraphicLayerElement> AddGraphicElementsToObject(IList<GraphicLayerElement> deletedGraphiclayersElements, IObjectChangeBuilder builder, IFileStorage fileStorage)
        {
            var importedGraphicLayerElements = new List<GraphicLayerElement>();
            if (deletedGraphiclayersElements != null)
            {
                foreach (var graphicLayerElement in deletedGraphiclayersElements)
                {
                    ImportGraphicLayerElements(builder, graphicLayerElement, graphicLayerElement.Serialize(), graphicLayerElement.GraphicLayerElementContent.GetStream(), fileStorage, DateTime.UtcNow, importedGraphicLayerElements);
                }
            }
            return importedGraphicLayerElements;
        }

        /// <summary>
        /// Expects a non-null list; each request is added with a predicate that targets the
        /// object's XPS-like files.
        /// </summary>
        public void AddRequestsToObject(IList<DSignatureRequest> deletedRequests, IObjectChangeBuilder builder)
        {
            foreach (var request in deletedRequests)
                builder.AddSignatureRequest(f => f.Name.IsXpsAlike(), request);
        }

        /// <summary>
        /// Elements without a file name are skipped and not recorded. Both files share one
        /// timestamp, taken by the caller for that element.
        /// </summary>
        private void ImportGraphicLayerElements(IObjectChangeBuilder builder, GraphicLayerElement graphicLayerElement, Stream stream, Stream imageStream, IFileStorage fileStorage, DateTime now, List<GraphicLayerElement> importedGraphicLayerElements)
        {
            if (string.IsNullOrEmpty(graphicLayerElement.GetFileName()))
                return;
            builder.AddFile(new DocumentInfo(graphicLayerElement.GetFileName(), () => stream, now, now, now), fileStorage);
            builder.AddFile(new DocumentInfo(graphicLayerElement.GetContentFileName(), () => imageStream, now, now, now), fileStorage);
            importedGraphicLayerElements.Add(graphicLayerElement);
        }

        /// <summary>
        /// Lays out the barcode for the encoded link using offsets, height, scale and text flags
        /// from the configuration; angle and alignments go on the holder. If the creator returns
        /// null, the holder has an empty Barcodes list.
        /// </summary>
        private BarcodeHolder GetBarCodeHolder(XElement barCodeConfiguration, IBarCodeCreator barCodeCreator, string encodedDocumentLink)
        {
            var item = barCodeConfiguration.ToBarCode();
            var firstBarCode = barCodeCreator.GetBarcodeInPathes(encodedDocumentLink, item.OffsetX, item.OffsetY, item.Height, item.Scale, item.ShowText, item.TextOnly);

            var barcodeHolder = new BarcodeHolder
            {
                Angle = item.Angle,
                HorizontalAlignment = item.HorizontalAlignment,
                VerticalAlignment = item.VerticalAlignment,
                Barcodes = new List<BarcodeOnPage>()
            };

            // The tuple items map as definition, uri, stream and page.
            if (firstBarCode != null)
                barcodeHolder.Barcodes.Add(new BarcodeOnPage { Stream = firstBarCode.Item3, Uri = firstBarCode.Item2, Definition = firstBarCode.Item1, Page = firstBarCode.Item4 });
            return barcodeHolder;
        }
    }
}
