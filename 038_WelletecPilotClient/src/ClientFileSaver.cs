/*
 * Writes one document file into a destination folder and returns the paths it wrote, choosing the
 * work by the file's extension. PDF-like files are copied, optionally stamped by extension
 * stampers into a "_print" copy, and can get an .xfdf file of annotations chosen by a search
 * filter. XPS-like files are rebuilt in memory: a part downloader fetches annotations, messages,
 * graphic layer elements, labels, barcodes and signatures, and GetXpsFileAsync merges them into a
 * copy of the input in a fixed order. Other files are copied unchanged. Each saved file then gets
 * its timestamps reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.Controls.Dialogs;
using static Welletec.Pilot.Core.ImmutableExtensions;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Data;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Transport;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Xps.Annotations;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Extensions;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using log4net;
using SearchKind = Welletec.Pilot.DataClasses.SearchKind;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Holds only the services injected at construction; every save builds its own part downloader
    /// and memory streams, so calls share no per-document state.
    /// </summary>
    public class ClientFileSaver : IClientFileSaver
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(FileSaveProvider));

        /// <summary>
        /// Context giving access to the repository, extension services, remote search and the file
        /// load operation factory used throughout the class.
        /// </summary>
        private readonly IContextWrapper _context;
        private readonly IBarcodeLabelsMerger _barcodeMerger;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IXpsWriter _xpsWriter;
        private readonly IFloatingElementsReaderWriter _floatingElementsReaderWriter;
        private readonly IDialogService _dialogService;
        private readonly IXpsPartDownloaderFactory _partDownloaderFactory;
               
        public ClientFileSaver(IContextWrapper context, IBarcodeLabelsMerger barcodeMerger,
            IContextThreadDispatcher dispatcher, IXpsWriter writer, IFloatingElementsReaderWriter readerWriter, 
            IDialogService dialogService, IXpsPartDownloaderFactory partDownloaderFactory)
        {
            _context = context;
            _barcodeMerger = barcodeMerger;
            _dispatcher = dispatcher;
            _xpsWriter = writer;
            _floatingElementsReaderWriter = readerWriter;
            _dialogService = dialogService;
            _partDownloaderFactory = partDownloaderFactory;
        }

        /// <summary>
        /// Takes ownership of fileStream and disposes it on exit. SaveSourceFiles and
        /// SavePrintVersion decide which files are written; a fallback keeps the source file when a
        /// print version was asked for but could not be made.
        /// </summary>
        public async Task<IReadOnlyList<string>> SaveFileAsync(IDocumentObject obj, SavableFile savableFile, Stream fileStream, string destinationFolder, FileSaverOptions options)
        {
            var result = new List<string>();
            // Base path of the saved file; the "_print" and annotation files take their names from
            // it, so the Overwrite choice made here also shapes their names.
            var filePath = IoUtils.PrepareFilePathToSave(savableFile.Extension, destinationFolder, savableFile.NameWithoutExtension, options.Overwrite, postfix: savableFile.Postfix);
            using (fileStream)
            {
                // PDF branch: the source copy, the stamped print copy and the .xfdf annotations
                // file are each decided independently.
                if (savableFile.FullName.IsPdfAlike())
                {
                    if (options.SaveSourceFiles)
                    {
                        SaveCommonFile(filePath, fileStream);
                        result.Add(filePath);
                    }

                    // The print copy needs at least one registered stamper, and at least one of
                    // them must accept this document's context.
                    var stampers = _context.GetExtensionsService().GetService<IPdfStamper>().ToList();
                    bool hasPrintFiles = false;
                    if (options.SavePrintVersion && stampers.Any())
                    {
                        var repository = _context.GetRepository();
                        // The stamp context pairs the document's data object with the creation
                        // time of its selected snapshot.
                        var pdfDocumentContext = new PdfDocumentContext(obj.DObject.ToDataObject(repository, _dispatcher), obj.SelectedSnapshot.Created);
                        if (stampers.Any(x => x.CanAddStamps(pdfDocumentContext)))
                        {
                            var printViewPdfFilePath = IoUtils.PrepareFilePathToSave(savableFile.Extension, destinationFolder, Path.GetFileNameWithoutExtension(filePath),
                                options.Overwrite, postfix: "_print");
                            // All stampers are passed on, including those that reported they
                            // cannot stamp this context; GetPrintViewPdfFileAsync applies each in
                            // turn.
                            await SavePrintViewPdfFileAsync(obj, pdfDocumentContext, printViewPdfFilePath, fileStream, stampers);
                            SetAttributesFile(printViewPdfFilePath, savableFile.File);
                            result.Add(printViewPdfFilePath);
                            hasPrintFiles = true;
                        }
                    }
                    // Case table: if SaveSourceFiles is set, the source is already written; if
                    // only SavePrintVersion is set and no stamper applied, the source is written
                    // here instead. With neither option set, no PDF is written and only an .xfdf
                    // may come out.
                    if (options.SavePrintVersion && !options.SaveSourceFiles && !hasPrintFiles)
                    {
                        // если печатный вид не получен, сохраняем исходный файл, чтобы не потерять его

                        SaveCommonFile(filePath, fileStream);
                        result.Add(filePath);
                    }

                    // The option pairs a display name with a search filter; an empty filter makes
                    // LoadAnnotationsAsync return nothing, so no .xfdf is written.
                    var (fileName, filter) = options.SaveAnnotationsFromFilter;
                    IReadOnlyList<IObject> annotations = await LoadAnnotationsAsync(obj, filter);
                    if (annotations.Any())
                    {
                        // An empty XFDF string also skips the file, so a set of annotations that
                        // yields no XFDF content leaves no empty file behind.
                        var xfdf = await XfdfCreator.CreateFromAnnotations(filePath, annotations, _context, _dispatcher);
                        if (!string.IsNullOrEmpty(xfdf))
                        {

                            // The display name is passed through GetValidFileName and wrapped in
                            // parentheses; a name "Review" gives the postfix " (Review)".
                            var annotationsPostfix = $" ({IoUtils.GetValidFileName(fileName)})";
                            var xfdfFilePath = IoUtils.PrepareFilePathToSave(".xfdf", destinationFolder, Path.GetFileNameWithoutExtension(filePath),
                                options.Overwrite, postfix: annotationsPostfix);
                            File.WriteAllText(xfdfFilePath, xfdf);
                            result.Add(xfdfFilePath);
                        }
                    }
                }
                else if (savableFile.FullName.IsXpsAlike())
                {
                    // XPS branch: the source is not copied byte for byte but rebuilt with the
                    // requested graphic layer option.
                    if (options.SaveSourceFiles)
                    {
                        await SaveXpsFileAsync(obj, savableFile.File, filePath, fileStream, options.GraphicLayerOption);
                        result.Add(filePath);
                    }

                    // The print copy uses the Embeded option and is written only when the document
                    // has layer content; otherwise, if the source was not requested, the rebuilt
                    // source is written as the fallback.
                    if (options.SavePrintVersion)
                    {
                        var printViewPdfFilePath = IoUtils.PrepareFilePathToSave(savableFile.Extension, destinationFolder, Path.GetFileNameWithoutExtension(filePath),
                            options.Overwrite, postfix: "_print");
                        if (await TrySavePrintViewXpsFileAsync(obj, savableFile.File, printViewPdfFilePath, fileStream))
                        {
                            SetAttributesFile(printViewPdfFilePath, savableFile.File);
                            result.Add(printViewPdfFilePath);
                        }
                        else if (!options.SaveSourceFiles)
                        {
                            await SaveXpsFileAsync(obj, savableFile.File, filePath, fileStream, options.GraphicLayerOption);
                            result.Add(filePath);
                        }
                    }
                }

                else
                {
                    // Files that are neither PDF-like nor XPS-like are copied as they are.
                    SaveCommonFile(filePath, fileStream);
                    result.Add(filePath);
                }

                // Runs for the base path in every branch; when nothing was written there, as in
                // the PDF case with neither option set, the existence check makes it a no-op.
                SetAttributesFile(filePath, savableFile.File);

                return result;
            }
        }

        /// <summary>
        /// Parses the filter with an annotation search context, binds the resulting search string
        /// to this document and its selected snapshot's creation time, then runs a local search
        /// limited to the "annotations" type filter with no result cap.
        /// </summary>
        private async Task<IReadOnlyList<IObject>> LoadAnnotationsAsync(IDocumentObject obj, string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return Array.Empty<IObject>();
            }

            var context = new InvariantAnnotationSearchExpressionContext(_context, _dialogService);
            var expression = context.SearchExpressionFactory.Parse(filter, context);
            var searchString = context.GetSearchRequest(expression, obj.DObject, obj.SelectedSnapshot.Created);
            var searchRequest = new DSearchRequest
            {
                SearchString = searchString,
                SearchKind = SearchKind.Local,
                MaxResults = int.MaxValue,
                TypeFilter = "annotations"
            };
            return await _context.RunRemoteSearchAsync(searchRequest, _dispatcher);
        }

        public async Task<MemoryStream> GetXpsFileAsync(IDocumentObject obj, INFile nFile, IXpsPartDownloader loader, Stream fileStream, bool contentOnly, GraphicLayerOption layerOption = GraphicLayerOption.Mixed)
        {
            // The download must finish first: every later step reads the loader's collections.
            await loader.DownloadAllAsync(_context, _dispatcher);

            // Edits are made on an in-memory copy, so the input stream's content is not altered by
            // the package operations below.
            var outStream = fileStream.CreateMemoryStream();

            // When signature requests on this file point at other files of the snapshot, the
            // unmodified copy is returned. The Embeded option skips this check and always merges
            // content.
            if (layerOption != GraphicLayerOption.Embeded && !CanAddContent(obj, nFile))
            {
                return outStream;
            }

            // contentOnly keeps graphic elements but drops annotations, messages and signatures.
            if (!contentOnly)
            {
                AddAnnotationsAndMessages(loader, outStream, layerOption, _dispatcher);
            }

            AddGraphicElements(obj, loader, layerOption, outStream);

            if (!contentOnly)
            {
                // Additional signature definitions are written before the signatures are merged.
                AddAdditionalSignatureDefinitions(outStream, loader);

                MergeSignatures(loader, outStream);

            }
            return outStream;
        }

        /// <summary>
        /// Applies each stamper in turn to one in-memory copy of the PDF, so later stampers see the
        /// stamps added by earlier ones.
        /// </summary>
        public async Task<MemoryStream> GetPrintViewPdfFileAsync(PdfDocumentContext pdfDocumentContext, IXpsPartDownloader loader, Stream fileStream, IReadOnlyList<IPdfStamper> graphicLayerHandlers)
        {
            await loader.DownloadAllAsync(_context, _dispatcher);

            var outStream = fileStream.CreateMemoryStream();

            foreach (var pdfStamper in graphicLayerHandlers)
            {
                // Each stamper starts reading from the beginning of the stream, as the previous
                // stamper may have left the position at the end.
                outStream.Seek(0, SeekOrigin.Begin);
                pdfStamper.AddStamps(outStream, PdfStamperMode.FileSaver, pdfDocumentContext);
            }

            return outStream;
        }

        /// <summary>
        /// Returns false as soon as one signature request references a snapshot file whose name is
        /// not "PilotDigitalSignature". Ids with no matching snapshot file are ignored, and a file
        /// with no requests returns true. Each id must parse as a Guid, or the Guid constructor
        /// throws a FormatException.
        /// </summary>
        private static bool CanAddContent(IDocumentObject obj, INFile nFile)
        {
            var requestIds = nFile.SignatureRequests.SelectMany(x => x.Signs);

            foreach (var requestId in requestIds)
            {
                var fileId = new Guid(requestId);
                var requestedFile = obj.SelectedSnapshot.Files.FirstOrDefault(x => x.Id == fileId);
                if (requestedFile != null && requestedFile.Name != "PilotDigitalSignature")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Nothing is written for the OnlyGraphicLayer option or when there are no annotations.
        /// Otherwise the memory stream is opened as a package and the annotation part is filled;
        /// disposing the package writes the changes back into the stream.
        /// </summary>
        private void AddAnnotationsAndMessages(IXpsPartDownloader loader, MemoryStream outStream, GraphicLayerOption layerOption, IContextThreadDispatcher dispatcher)
        {
            if (layerOption == GraphicLayerOption.OnlyGraphicLayer) return;
            if (!loader.Annotations.Any()) return;

            var anotations = loader.Annotations;
            using (var package = Package.Open(outStream, FileMode.Open, FileAccess.ReadWrite))
            using (var xpsDAnnotations = package.GetStreamInPackage("urn:uuid:DBE44560-FCCE-4CD9-B5E7-3253FED110B5", "/DAnnotations.xml", "application/x-welletec.dannotations+xml", true))
            {
                var metadata = _context.GetRepository().GetMetadata();
                var annotations = new DAnnotations();
                foreach (var annotation in anotations)
                {
                    var dAnnotation = GetAnnotation(annotation, metadata, out var states);
                    // Annotations of type "doc_photo360" are left out, and so are their user
                    // states, since the state loop below is skipped too.
                    if (dAnnotation.TypeName == "doc_photo360") continue;
                    // Each annotation carries the text of its discussion, merged into one string.
                    dAnnotation.MessageText = GetMergedMesseges(loader, annotation.Id);
                    annotations.Annotations.Add(dAnnotation);

                    foreach (var state in states)
                    {
                        // User states are collected once per Id across all annotations; two
                        // annotations in the same state add a single entry.
                        if (annotations.UserStates.All(x => x.Id != state.Id))
                        {
                            annotations.UserStates.Add(state.Dto);
                        }
                    }
                }

                annotations.Serialize(xpsDAnnotations);
            }
        }

        /// <summary>
        /// Picks the text messages and questions of the annotation's chat in local date order. A
        /// message that is the annotation itself or replies to it directly is written as bare text;
        /// any other message is preceded by its author's name and date. Each entry ends with a
        /// blank line, and the trailing one is trimmed away.
        /// </summary>
        private string GetMergedMesseges(IXpsPartDownloader loader, Guid annotationId)
        {
            var repository = _context.GetRepository();
            var messages = loader.AnnotationMessages
                .Where(x => x.ChatId == annotationId && (x.Type == MessageType.TextMessage || x.Type == MessageType.Question))
                .OrderBy(x => x.LocalDate);
            var messageText = string.Empty;

            foreach (var message in messages)
            {
                var data = message.GetMessageData<DTextMessageData>();
                if (message.Id == annotationId || message.RelatedMessageId == annotationId)
                {
                    messageText += data.Text + Environment.NewLine + Environment.NewLine;
                }
                else
                {
                    // The author is looked up by creator id in the repository for the header line.
                    var person = repository.GetPerson(message.CreatorId);
                    messageText += person.ActualName() + " " + message.LocalDate + Environment.NewLine +
                        data.Text + Environment.NewLine + Environment.NewLine;
                }


            }

            return messageText.TrimEnd();
        }

        /// <summary>
        /// Builds the saved form of one annotation object: markups, or the older annotation
        /// attribute when there are none, plus text, type name, user states, creation date and
        /// author. The states found are also returned through the out parameter so the caller can
        /// list them once for the whole part.
        /// </summary>
        private static DAnnotation GetAnnotation(IObject obj, INMetadata metadata, out List<INUserState> states)
        {
            var annotation = new DAnnotation
            {
                AnnotationId = obj.Id,
                Markups = GetMarkupString(obj)
            };

            if (string.IsNullOrEmpty(annotation.Markups))
            {
                //до внедрения механизма мультискоростей аннотации хранились в этом виде
                annotation.Annotation = GetAnnotationFromOldAttribute(obj);
            }

            annotation.AnnotationText = ExportImportUtils.GetAnnotationText(obj);
            annotation.TypeName = obj.Type.Name;
            states = new List<INUserState>();

            // Only attributes of the UserState type are examined; an unset attribute or a Guid
            // unknown to the metadata adds no state.
            var stateAttrbutes = obj.Type.Attributes.Where(x => x.Type == MAttrType.UserState);

            foreach (var attribute in stateAttrbutes)
            {
                DValue dState;
                Guid? stateId = obj.Attributes.TryGetValue(attribute.Name, out dState) ? dState.GuidValue : null;
                var state = stateId.HasValue ? metadata.UserStates.FirstOrDefault(x => x.Id == stateId) : null;
                if (state != null)
                {
                    states.Add(state);
                    annotation.States.Add((attribute.Name, state.Name));
                }

            }

            // The "o" format writes a round-trip ISO 8601 date, so the date can be parsed back
            // without loss.
            annotation.CreationDate = obj.Created.ToString("o");
            annotation.Author = obj.Creator.DisplayName;
            return annotation;
        }

        /// <summary>
        /// Reads the older XML form of the "annotation" attribute and keeps only the container with
        /// the highest Version, serialized again. An empty string results when the list is empty or
        /// has another type.
        /// </summary>
        private static string GetAnnotationFromOldAttribute(IObject obj)
        {
            var dValue = obj.Attributes.FirstOrDefault(x => x.Key == "annotation");

            using (var reader = new StringReader((string)dValue.Value))
            {
                var containers = (AnnotationSerializers.AnnotationSerializer.Deserialize(reader) as List<AnnotationContainer>)?.OrderByDescending(c => c.Version).Take(1).ToList();
                if (containers != null && containers.Any())
                {
                    return AnnotationSerializers.SerializeToString(containers);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// A missing "markups" attribute returns an empty string, which makes GetAnnotation use the
        /// older attribute.
        /// </summary>
        private static string GetMarkupString(IObject obj)
        {
            if (!obj.Attributes.TryGetValue("markups", out var dValue))
            {
                return string.Empty;
            }

            return GetMarkupString(MarkupSerializer.Deserialize(dValue.ArrayByteValue));
        }

        /// <summary>
        /// The markups as the annotation part holds them: the latest version only, Base64 (the XPS
        /// viewer's saver writes its annotations in this form too).
        /// </summary>
        public static string GetMarkupString(MarkupCollection savedMarkups)
        {
            savedMarkups.GetLatestVersion().Version = 0;

            // The packed collection holds a single version, so the Base64 string carries no
            // earlier versions.
            var markupPack = new MarkupCollection(new List<MarkupVersion> { savedMarkups.GetLatestVersion() });

            var stream = MarkupSerializer.Serialize(markupPack);
            return Convert.ToBase64String(stream);
        }


        /// <summary>
        /// OnlyGraphicLayer adds nothing here. OnlyLabelsHolder writes all labels, barcodes and
        /// graphic elements as floating items. Embeded injects all of them into the page content.
        /// Mixed writes floating items and injects constant ones. Any other option throws an
        /// ArgumentException.
        /// </summary>
        private void AddGraphicElements(IDocumentObject obj, IXpsPartDownloader loader, GraphicLayerOption layerOption, MemoryStream outStream)
        {
            if (layerOption == GraphicLayerOption.OnlyGraphicLayer)
            {
                return;
            }

            var repository = _context.GetRepository();
            if (layerOption == GraphicLayerOption.OnlyLabelsHolder)
            {
                _floatingElementsReaderWriter.WriteLabel(outStream, loader.TextLabels, obj.Attributes.ToDictionary(o => o.Key, o => o.Value), obj.Type, repository);
                _floatingElementsReaderWriter.WriteBarcode(outStream, loader.Barcode, obj.Attributes.ToDictionary(o => o.Key, o => o.Value), obj.Type, repository);
                _floatingElementsReaderWriter.WriteGraphicLayer(outStream, loader.GraphicLayerElements);
                return;
            }

            if (layerOption == GraphicLayerOption.Embeded)
            {
                // Label values come from the object's attributes, and only non-service attributes
                // of its type are offered to the merger.
                InjectGraphicLayerElements(outStream, loader.GraphicLayerElements.ToList());
                InjectBarcodeAndTextLabels(outStream, loader.TextLabels, loader.Barcode,
                                           obj.Attributes.ToDictionary(o => o.Key, o => o.Value),
                                           obj.Type.Attributes.Where(a => !a.IsService).ToList());
                return;
            }

            // For Mixed, the label and barcode configurations are split into their floating and
            // constant parts, and graphic elements are split by IsFloating below.
            var textLabels = XpsWriter.GetFloatingTextLabel(loader.TextLabels);
            var barcode = XpsWriter.GetFloatingBarcode(loader.Barcode);
            var floatingElements = new List<GraphicLayerElement>();
            var constTextLabels = XpsWriter.GetConstantTextLabel(loader.TextLabels);
            var constBarcode = XpsWriter.GetConstantBarcode(loader.Barcode);
            var constElements = new List<GraphicLayerElement>();

            foreach (var element in loader.GraphicLayerElements)
            {
                if (element.IsFloating)
                {
                    floatingElements.Add(element);
                }
                else
                {
                    constElements.Add(element);
                }
            }

            if (layerOption == GraphicLayerOption.Mixed)
            {
                _floatingElementsReaderWriter.WriteLabel(outStream, textLabels, obj.Attributes.ToDictionary(o => o.Key, o => o.Value), obj.Type, repository);
                _floatingElementsReaderWriter.WriteBarcode(outStream, barcode, obj.Attributes.ToDictionary(o => o.Key, o => o.Value), obj.Type, repository);
                _floatingElementsReaderWriter.WriteGraphicLayer(outStream, floatingElements);

                // When the document is sealed once the floating items are written, the constant
                // items are not injected into its content.
                if (obj.DObject.IsSealed(outStream))
                {
                    return;
                }

                InjectGraphicLayerElements(outStream, constElements);
                InjectBarcodeAndTextLabels(outStream, constTextLabels, constBarcode,
                                           obj.Attributes.ToDictionary(o => o.Key, o => o.Value),
                                           obj.Type.Attributes.Where(a => !a.IsService).ToList());
                return;
            }

            throw new ArgumentException("layerOption");
        }

        /// <summary>
        /// An empty list is skipped; otherwise the writer returns a new document that is copied
        /// back into the same stream, so later steps work on the updated content.
        /// </summary>
        private void InjectGraphicLayerElements(Stream inStream, List<GraphicLayerElement> embededGraphicElements)
        {
            if (!embededGraphicElements.Any())
            {
                return;
            }

            using (var newDocStream = _xpsWriter.InjectGraphicLayerElements(inStream, embededGraphicElements))
            {
                newDocStream.CopyStream(inStream);
            }
        }

        /// <summary>
        /// When both configurations are empty, nothing happens. The merge runs inside
        /// DoInSTAThread; an exception there is captured and rethrown on the calling thread, so the
        /// failure reaches the caller instead of staying on the worker.
        /// </summary>
        private void InjectBarcodeAndTextLabels(Stream docStream, string textLabelConfiguration, string barcodeConfiguration,
                                                Dictionary<string, object> attributesValue, List<INAttribute> attributes)
        {
            if (string.IsNullOrEmpty(textLabelConfiguration) && string.IsNullOrEmpty(barcodeConfiguration)) return;
            Exception e = null;
            ThreadUtils.DoInSTAThread(() =>
            {
                try
                {
                    using (var newDocStream = _barcodeMerger.Merge(docStream, textLabelConfiguration,
                        barcodeConfiguration, attributesValue, attributes, _context.GetRepository()))
                    {
                        newDocStream.CopyStream(docStream);
                    }
                }
                catch (Exception exception)
                {
                    e = exception;
                }
            });
            if (e != null) throw e;
        }

        /// <summary>
        /// Signature definitions are added before the signatures. A failed verification of the
        /// merged signatures throws a SignatureException whose message includes the result.
        /// </summary>
        private void MergeSignatures(IXpsPartDownloader loader, Stream outStream)
        {
            if (loader.SignatureDefinitions != null && loader.SignatureDefinitions.Count > 0)
            {
                XpsSignatureHelper.AddDefinitions(loader.SignatureDefinitions, outStream);
            }

            if (loader.Signatures != null && loader.Signatures.Count > 0)
            {
                var authResult = XpsSignatureHelper.MergeDigitalSignatures(loader.Signatures, outStream);

                if (!authResult.IsResultOk())
                {
                    throw new SignatureException(Resources.IncorrectDefinitionDigitalSignaturesMessage + ". Error: " + authResult);
                }
            }
        }

        /// <summary>
        /// Copies each additional signature request with IsAdditional set and writes the collection
        /// into the definitions part of the package; with no additional requests, the package is
        /// not opened.
        /// </summary>
        private static void AddAdditionalSignatureDefinitions(Stream outStream, IXpsPartDownloader loader)
        {
            if (!loader.AdditionalSignatureRequests.Any())
            {
                return;
            }

            var signatureRequests = new SignatureRequestCollection
            {
                Requests = new List<DSignatureRequest>()
            };

            foreach (var request in loader.AdditionalSignatureRequests)
            {
                var dSignatureRequest = new DSignatureRequest
                {
                    Id = request.Id,
                    Role = request.Role,
                    DatabaseId = request.DatabaseId,
                    RequestedSigner = request.RequestedSigner,
                    IsAdditional = true
                };
                dSignatureRequest.Signs.AddRange(request.Signs);
                signatureRequests.Requests.Add(dSignatureRequest);
            }

            using (var package = Package.Open(outStream, FileMode.Open, FileAccess.ReadWrite))
            {
                using (var definitions = package.GetStreamInPackage("urn:uuid:B67953FC-E7D6-4CC6-8B85-F885501E2425", "/Definitions.xml", "application/x-welletec.definitions+xml", true))
                {
                    signatureRequests.Serialize(definitions);
                }
            }
        }

        /// <summary>
        /// Builds the full XPS (annotations and signatures included) in memory and writes it to the
        /// path; File.Create replaces any existing file there.
        /// </summary>
        private async Task SaveXpsFileAsync(IDocumentObject obj, INFile file, string filePath, Stream fileStream, GraphicLayerOption layerOption = GraphicLayerOption.Mixed)
        {
            using (var newFileStream = await SaveXpsFileAsync(obj, file, fileStream, false, layerOption))
            using (var createStream = File.Create(filePath))
            {
                newFileStream.CopyStream(createStream);
            }
        }
        private async Task SavePrintViewPdfFileAsync(IDocumentObject obj, PdfDocumentContext pdfDocumentContext, string filePath, Stream fileStream, 
            IReadOnlyList<IPdfStamper> graphicLayerHandlers)
        {
            // A loader is created for this save only and passed to GetPrintViewPdfFileAsync, which
            // downloads its parts before stamping.
            var loader = _partDownloaderFactory.Create(obj.DObject, _context.GetFileLoadOperationFactory(), _context.GetRepository(),
                new GraphicElementContentFactory(_dispatcher), _dispatcher);
            using (var newFileStream = await GetPrintViewPdfFileAsync(pdfDocumentContext, loader, fileStream, graphicLayerHandlers))
            using (var createStream = File.Create(filePath))
            {
                newFileStream.CopyStream(createStream);
            }
        }
        /// <summary>
        /// Returns true and writes an Embeded copy when the document has any graphic layer element,
        /// text label, barcode, annotation or annotation message; otherwise it writes nothing and
        /// returns false so the caller can fall back.
        /// </summary>
        private async Task<bool> TrySavePrintViewXpsFileAsync(IDocumentObject obj, INFile file, string filePath, Stream fileStream)
        {
            var loader = _partDownloaderFactory.Create(obj.DObject, _context.GetFileLoadOperationFactory(), _context.GetRepository(),
                new GraphicElementContentFactory(_dispatcher), _dispatcher);
            // This download is used only for the content check; SaveXpsFileAsync creates and fills
            // its own loader before building the file.
            await loader.DownloadAllAsync(_context, _dispatcher);
            if (loader.GraphicLayerElements.Any() || loader.TextLabels != null || loader.Barcode != null || loader.Annotations.Any() || loader.AnnotationMessages.Any())
            {
                using (var newFileStream = await SaveXpsFileAsync(obj, file, fileStream, false, GraphicLayerOption.Embeded))
                using (var createStream = File.Create(filePath))
                {
                    newFileStream.CopyStream(createStream);
                }
                return true;
            }
            else return false;

        }

        /// <summary>
        /// Сохраняет xps-файл в память
        /// </summary>
        /// <param name="contentOnly">только контент документа и графические элементы. Без аннотаций и подписей</param>
        public Task<MemoryStream> SaveXpsFileAsync(IDocumentObject obj, INFile file, Stream inputStream, bool contentOnly, GraphicLayerOption layerOption = GraphicLayerOption.Mixed)
        {
            // Each call gets a new loader; the task from GetXpsFileAsync is returned without
            // awaiting it here.
            var loader = _partDownloaderFactory.Create(obj.DObject, _context.GetFileLoadOperationFactory(), _context.GetRepository(),
                new GraphicElementContentFactory(_dispatcher), _dispatcher);
            return GetXpsFileAsync(obj, file, loader, inputStream, contentOnly, layerOption);
        }

        /// <summary>
        /// Copies the stream from its current position into a newly created or truncated file.
        /// </summary>
        private void SaveCommonFile(string filePath, Stream fileStream)
        {
            using (var createStream = File.Create(filePath))
            {
                fileStream.CopyTo(createStream);
            }
        }

        private void SetAttributesFile(string filePath, INFile nFile)
        {
            if (!File.Exists(filePath))
            {
                return;
            }

            // One timestamp is taken and used for all three times, so write, creation and access
            // times of the saved file match.
            var time = DateTime.Now;
            File.SetLastWriteTimeUtc(filePath, time);
            File.SetCreationTimeUtc(filePath, time);
            File.SetLastAccessTimeUtc(filePath, time);
        }
    }
}
