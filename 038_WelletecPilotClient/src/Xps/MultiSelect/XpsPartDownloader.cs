/*
 * Fetches the parts that go with an object's XPS document through file load operations made by the
 * injected factory: the XPS body, signatures, annotations and their messages, barcode and
 * text-label strings, and graphic layer elements with their content. Each download method picks
 * files from a file list by name, creates an operation, subscribes a completion handler and calls
 * Processing. Results land in the public properties when those handlers run. Graphic layer
 * elements load in two steps: the element file is deserialized first, then its separate content
 * file is loaded and attached to it. The _files field carries the file list from the starting
 * methods to those handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.Client.Xps.MultiSelect
{
    internal class XpsPartDownloader : IXpsPartDownloader
    {
        /// <summary>
        /// The object whose actual file snapshot supplies every file list used here, except the
        /// lists passed in to DownloadXpsBody and DownloadLabels(files).
        /// </summary>
        protected INObject _actualObject;
        private readonly IFileLoadOperationFactory _factory;
        private readonly IGraphicElementContentFactory _graphicElementContentFactory;
        /// <summary>
        /// Set by the two graphic layer download methods so that their completion handlers can find
        /// content files in the same snapshot. It stays null until one of them has run.
        /// </summary>
        private IReadOnlyList<INFile> _files;
        public XpsPartDownloader(INObject actualObject, IFileLoadOperationFactory factory,
            IGraphicElementContentFactory graphicElementContentFactory)
        {
            _actualObject = actualObject;
            _factory = factory;
            _graphicElementContentFactory = graphicElementContentFactory;
            // Only these two lists are created here. Annotations, the signature lists, Barcode and
            // TextLabels stay null until their download method or handler assigns them.
            GraphicLayerElements = new List<GraphicLayerElement>();
            AnnotationMessages = new List<INMessage>();
        }
        public IList<IObject> Annotations { get; private set; }
        public IList<System.Windows.Xps.Packaging.XpsSignatureDefinition> SignatureDefinitions { get; private set; }

        public IList<DSignatureRequest> AdditionalSignatureRequests { get; private set; }

        public IList<DigitalSignature> Signatures { get; private set; }
        public IList<GraphicLayerElement> GraphicLayerElements { get; private set; }
        public string Barcode { get; private set; }
        public string TextLabels { get; private set; }
        public List<INMessage> AnnotationMessages { get; private set; }

        /// <summary>
        /// A delegate property rather than an event. It is invoked with null arguments when a
        /// single-element download ends without an element.
        /// </summary>
        public EventHandler<GraphicLayerLoadedEventArgs> OnGraphicLayerElementLoaded { get; set; }

        public Func<Stream> DownloadXpsBody(IReadOnlyList<INFile> files)
        {
            // Only the first file whose name is XPS-like is used; with none, the method returns
            // null.
            var xpsFile = files.FirstOrDefault(f => f.Name.IsXpsAlike());
            Func<Stream> xpsBodyStream = null;
            if (xpsFile != null)
            {
                var operation = _factory.Create(xpsFile);
                operation.Completed += (sender, e) =>
                {
                    if (operation.IsCompletedSuccessfully())
                    {
                        // This assigns the local captured by the lambda. The return below sees it
                        // only if Completed was raised before Processing returned; otherwise the
                        // caller gets null.
                        xpsBodyStream = e.GetStream;
                    }
                };
                operation.Processing();
            }

            return xpsBodyStream;
        }

        public void DownloadSignatures()
        {
            var importer = new PilotSignatureImporter();
            importer.DownloadSignaturesAndDefinitions(_actualObject, _factory);
            SignatureDefinitions = importer.GetDefinitions();
            AdditionalSignatureRequests = importer.GetAdditionalRequests();
            Signatures = importer.GetSignatures();
        }

        public (IList<IObject>, IList<INMessage>) DownloadAnnotationsAndMessages(IContextWrapper context,
            IContextThreadDispatcher dispatcher, DateTime versionUtc)
        {
            var annotationLoader = new AnnotationLoader(context, dispatcher);
            // Annotations are loaded inside dispatcher.Invoke. The loop below reads Annotations
            // after Invoke returns, so it relies on the assignment having run by then.
            dispatcher.Invoke(() => { Annotations = annotationLoader.Load(_actualObject, versionUtc).ToList(); });
            foreach (var annotation in Annotations)
            {
                var importMessageLoader = new ImportMessageLoader(context, dispatcher);
                var messages = importMessageLoader.Load(annotation.Id);
                // Messages are appended to the list created in the constructor, and nothing clears
                // it. Repeated calls therefore add to the earlier results.
                AnnotationMessages.AddRange(messages);
            }

            return (Annotations, AnnotationMessages);
        }

        public void DownloadLabels()
        {
            DownloadLabels(_actualObject.ActualFileSnapshot.Files);
        }
        public void DownloadLabels(IReadOnlyList<INFile> files)
        {
            // The name must equal "PilotTextLabels" exactly. With no such file, TextLabels keeps
            // its previous value.
            var textLabelsFile = files.FirstOrDefault(f => f.Name.Equals("PilotTextLabels"));
            if (textLabelsFile == null)
            {
                return;
            }

            var operation = _factory.Create(textLabelsFile);
            operation.Completed += TextBlocksFileLoadCompleted;
            operation.Processing();
        }

        public void DownloadBarcode()
        {
            var barcodeFile =
                _actualObject.ActualFileSnapshot.Files.FirstOrDefault(f => f.Name.Equals("PilotBarcode"));
            if (barcodeFile == null)
            {
                return;
            }

            var operation = _factory.Create(barcodeFile);
            operation.Completed += BarcodeFileLoadCompleted;
            operation.Processing();
        }

        public void DownloadGraphicLayerElements()
        {
            // Stored so that GraphicLayerLoadingCompleted can look up content files in the same
            // snapshot.
            _files = _actualObject.ActualFileSnapshot.Files;
            var files = _files
                .Where(f => f.Name.Contains("PILOT_GRAPHIC_LAYER_ELEMENT_"))
                .OrderByDescending(f => f.Modified)
                .ToList();
            // Clearing here lets a reload start from an empty list, since the handlers only ever
            // add elements.
            GraphicLayerElements.Clear();
            foreach (var file in files)
            {
                var operation = _factory.Create(file);
                operation.Completed += GraphicLayerLoadingCompleted;
                operation.Processing();
            }
        }
        public void DownloadGraphicLayerElement(Guid id)
        {
            _files = _actualObject.ActualFileSnapshot.Files;
            // This is a substring match on the prefix plus the Guid's default string form. A
            // missing file is reported straight away with null arguments.
            var file = _files.FirstOrDefault(f => f.Name.Contains("PILOT_GRAPHIC_LAYER_ELEMENT_" + id));
            if (file == null)
            {
                OnGraphicLayerElementLoaded?.Invoke(this, null);
                return;
            }
            var operation = _factory.Create(file);
            operation.Completed += GraphicElementLoadingCompleted;
            operation.Processing();
        }

        internal void GraphicLayerLoadingCompleted(object sender, FileLoadOperationCompletedEventArgs e)
        {
            var operation = (IFileLoadOperation)sender;
            // Each handler unsubscribes itself, so an operation raising Completed again does not
            // run it twice.
            operation.Completed -= GraphicLayerLoadingCompleted;
            if (operation.IsCompletedSuccessfully())
            {
                GraphicLayerElement graphicElement;
                using (var stream = e.GetStream())
                {
                    // The stream is rewound before deserializing because its position on arrival
                    // is not assumed.
                    stream.Position = 0;
                    graphicElement = GraphicLayerElement.Deserialize(stream);
                }
                // Elements already in the list are skipped by ElementId. A failed load or a null
                // result is dropped silently, with no callback.
                if (graphicElement != null && GraphicLayerElements.All(g => g.ElementId != graphicElement.ElementId))
                {
                    graphicElement.FileName = e.FileName;
                    var contentFileName = graphicElement.GetContentFileName();
                    var file = _files.FirstOrDefault(f => f.Name.Equals(contentFileName));
                    // The element is added only when its content file exists in _files, so every
                    // listed element has a content load started for it.
                    if (file != null)
                    {
                        GraphicLayerElements.Add(graphicElement);
                        var operation2 = _factory.Create(file);
                        operation2.Completed += GraphicLayerContentLoadingCompleted;
                        operation2.Processing();
                    }
                }
            }
        }

        internal void GraphicLayerContentLoadingCompleted(object sender, FileLoadOperationCompletedEventArgs e)
        {
            var operation2 = (IFileLoadOperation)sender;
            operation2.Completed -= GraphicLayerContentLoadingCompleted;
            if (!operation2.IsCompletedSuccessfully())
            {
                return;
            }
            using (var stream = e.GetStream.Invoke())
            {
                // The bytes are copied into a MemoryStream so the content factory gets a stream
                // that stays readable after the using block disposes the downloaded one.
                var memoryStream = new MemoryStream();
                stream.CopyTo(memoryStream);
                AddContentGraphicLayerElementToList(memoryStream, e.FileName);
            }
        }

        private GraphicLayerElement AddContentGraphicLayerElementToList(Stream stream, string fileName)
        {
            stream.Position = 0;
            // Matches the element whose ContentId string occurs in the file name. For example,
            // "PILOT_CONTENT_GRAPHIC_LAYER_ELEMENT_" followed by the Guid matches that element.
            // First throws when no element matches.
            var graphicElement = GraphicLayerElements.First(e => fileName.Contains(e.ContentId.ToString()));
            var content = _graphicElementContentFactory.MakeContent(graphicElement.ContentType, stream);
            graphicElement.GraphicLayerElementContent = content;
            return graphicElement;
        }

        internal void GraphicElementLoadingCompleted(object sender, FileLoadOperationCompletedEventArgs e)
        {
            // Every path through this handler invokes OnGraphicLayerElementLoaded once, except the
            // path that starts a content load; there GraphicElementContentLoadingCompleted raises
            // it instead.
            var operation = (IFileLoadOperation)sender;
            operation.Completed -= GraphicElementLoadingCompleted;
            if (operation.IsCompletedSuccessfully())
            {
                GraphicLayerElement actualGraphicElement;
                using (var stream = e.GetStream.Invoke())
                {
                    stream.Position = 0;
                    actualGraphicElement = GraphicLayerElement.Deserialize(stream);
                }
                if (actualGraphicElement != null)
                {
                    var exitedGraphicElement = GraphicLayerElements.FirstOrDefault(g => g.ElementId == actualGraphicElement.ElementId);
                    if (exitedGraphicElement == null)
                    {
                        // Unlike the bulk path, this uses an exact name built from the fixed
                        // prefix and ContentId rather than GetContentFileName.
                        var file = _files.FirstOrDefault(f =>
                            f.Name.Equals(
                                "PILOT_CONTENT_GRAPHIC_LAYER_ELEMENT_" + actualGraphicElement.ContentId));
                        if (file == null)
                        {
                            // When the content file is missing, the element is not added to the
                            // list and callers get null arguments.
                            OnGraphicLayerElementLoaded?.Invoke(this, null);
                            return;
                        }
                        GraphicLayerElements.Add(actualGraphicElement);
                        var operation2 = _factory.Create(file);
                        operation2.Completed += GraphicElementContentLoadingCompleted;
                        operation2.Processing();
                    }
                    else
                    {
                        // An element that is already loaded is updated in place, and its existing
                        // content object is kept. No new content download is made.
                        exitedGraphicElement.Actualize(actualGraphicElement);
                        OnGraphicLayerElementLoaded?.Invoke(this, new GraphicLayerLoadedEventArgs(new List<GraphicLayerElement>() { exitedGraphicElement }));
                        return;
                    }
                }
                else
                {
                    OnGraphicLayerElementLoaded?.Invoke(this, null);
                    return;
                }
            }
            else
            {
                OnGraphicLayerElementLoaded?.Invoke(this, null);
                return;
            }
        }
        internal void GraphicElementContentLoadingCompleted(object sender, FileLoadOperationCompletedEventArgs e)
        {
            var operation2 = (IFileLoadOperation)sender;
            operation2.Completed -= GraphicElementContentLoadingCompleted;
            if (!operation2.IsCompletedSuccessfully())
            {
                // Failure is reported with null arguments, but the element added by
                // GraphicElementLoadingCompleted stays in the list without content.
                OnGraphicLayerElementLoaded?.Invoke(this, null);
                return;
            }
            GraphicLayerElement graphicElement;
            using (var stream = e.GetStream.Invoke())
            {
                var memoryStream = new MemoryStream();
                stream.CopyTo(memoryStream);
                graphicElement = AddContentGraphicLayerElementToList(memoryStream, e.FileName);
            }
            OnGraphicLayerElementLoaded?.Invoke(this, new GraphicLayerLoadedEventArgs(new List<GraphicLayerElement>() { graphicElement }));
        }

        internal void TextBlocksFileLoadCompleted(object sender, FileLoadOperationCompletedEventArgs e)
        {
            var operation = (IFileLoadOperation)sender;
            operation.Completed -= TextBlocksFileLoadCompleted;

            if (!operation.IsCompletedSuccessfully())
            {
                // A failed load rethrows the operation's error from inside the Completed handler,
                // so it surfaces wherever Processing raises Completed.
                throw e.Error;
            }

            string actualContent;
            using (var stream = new StreamReader(e.GetStream()))
            {
                // The whole file is read as text with StreamReader's default encoding detection.
                actualContent = stream.ReadToEnd();
            }

            TextLabels = actualContent;
        }

        internal void BarcodeFileLoadCompleted(object sender, FileLoadOperationCompletedEventArgs e)
        {
            var operation = (IFileLoadOperation)sender;
            operation.Completed -= BarcodeFileLoadCompleted;

            if (!operation.IsCompletedSuccessfully())
            {
                // As for text labels, the stored error is rethrown from inside the handler.
                throw e.Error;
            }

            string actualContent;
            using (var stream = new StreamReader(e.GetStream()))
            {
                actualContent = stream.ReadToEnd();
            }

            Barcode = actualContent;
        }

        public void DownloadAll(IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            DownloadSignatures();
            // Annotations are requested as of the creation time of the actual file snapshot.
            DownloadAnnotationsAndMessages(context, dispatcher, _actualObject.ActualFileSnapshot.Created);
            DownloadBarcode();
            DownloadLabels();
            // This clears and reloads the graphic layer elements. Like the barcode and label
            // loads, it may finish only after DownloadAll returns, once the operations raise
            // Completed.
            DownloadGraphicLayerElements();
        }
    }
}
