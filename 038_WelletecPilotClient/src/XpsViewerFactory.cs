/*
 * Builds document previews. The factory loads an object by id and has the preview model builder
 * produce a model from it. It returns a view bound to that model together with a wrapper that
 * drives the same model. The wrapper passes zoom, filter, visibility and click-subscription calls
 * straight through. For ShowDocument, it first turns the object's XPS- or PDF-like file into a
 * stream paired with a rendering strategy.
 */
using System;
using System.Linq;
using System.Windows;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.XpsRender.Sdk;

namespace Welletec.Pilot.Client
{
    internal class XpsViewerFactory : IXpsViewerFactory
    {
        readonly IPreviewModelBuilder _previewModelBuilder;
        readonly IContextWrapper _context;

        public XpsViewerFactory(IPreviewModelBuilder previewModelBuilder, IContextWrapper context)
        {
            _previewModelBuilder = previewModelBuilder;
            _context = context;
        }

        /// <summary>
        /// Both tuple items share one model, so calls made through the second item change what the
        /// first displays. Each call builds a new model and so yields an independent viewer.
        /// </summary>
        public Tuple<FrameworkElement, IXpsViewer> GetViewer(Guid documentId, IMenu<XpsRenderClickPointContext> contextMenu, IXpsAnnotationHandler annotationCallback)
        {
            IObject document = _context.GetRepository().GetObject(documentId);

            var model = _previewModelBuilder.Build(document, _context.GetRepository(), contextMenu, annotationCallback, _context.GetExtensionsService());
            
            var xpsViewerInteraction = new XpsViewerInteraction(model, _context.GetFileStorage(), _context.GetRepository());

            return new Tuple<FrameworkElement, IXpsViewer>(new XpsRenderView{ViewModel= model}, xpsViewerInteraction);
        }
    }
    
    internal class XpsViewerInteraction : IXpsViewer
    {
        readonly IXpsViewerSdk _previewModel;
        private readonly IFileStorage _fileStorage;
        private readonly IProjectionsRepository _repository;
        public int CurrentPageNumber => _previewModel.CurrentPageNumber;

        public XpsViewerInteraction(IXpsViewerSdk previewModel, IFileStorage fileStorage, IProjectionsRepository repository)
        {
            _previewModel = previewModel;
            _fileStorage = fileStorage;
            _repository = repository;
            
        }

        /// <summary>
        /// If the object has no matching file, the call does nothing and the current display is
        /// left unchanged.
        /// </summary>
        public void ShowDocument(Guid documentId)
        {
            var documentContext = GetFileContext(documentId, _fileStorage);
            if (documentContext != null)
            {
                _previewModel.Show(documentContext);
            }
        }

        public void SetAnnotationsFilter(string caption, string searchString)
        {
            _previewModel.SetAnnotationsFilter(caption, searchString);
        }

        public void ZoomToFit(int pageNumber)
        {
            _previewModel.ZoomToFit(pageNumber);
        }

        public void ZoomIn()
        {
            _previewModel.ZoomIn();
        }

        public void ZoomOut()
        {
            _previewModel.ZoomOut();
        }

        /// <summary>
        /// A scale of 1 is used when the caller gives none.
        /// </summary>
        public void ZoomToElement(Guid id, double scale = 1)
        {
            _previewModel.ZoomToElement(id, scale);
        }

        public void SubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
        {
            _previewModel.SubscribeLeftMouseClick(leftMouseClickListener);
        }

        public void UnsubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
        {
            _previewModel.UnsubscribeLeftMouseClick(leftMouseClickListener);
        }

        public void SetGraphicLayerElementsVisibility(System.Collections.Generic.IList<Guid> elementIds, bool hidden)
        {
            _previewModel.SetGraphicLayerElementsVisibility(elementIds, hidden);
        }

        private DocumentContext GetFileContext(Guid documentId, IFileStorage storage)
        {
            // Only the object's actual file snapshot is searched. When several names pass the
            // check, the order of Files decides which one is taken.
            var file = _repository.GetObject(documentId).ActualFileSnapshot.Files.FirstOrDefault(f => f.Name.IsXpsOrPdfAlike());

            if (file == null)
            {
                return null;
            }

            // A copy the storage already holds under the file id is reopened. Otherwise the
            // storage is asked to create one from the file record.
            var fileStream = storage.Exists(file.Id) ? storage.Open(file.Id) : storage.Create(file);

            // Any name that passed the XPS-or-PDF check but fails the XPS check gets the PDF
            // strategy. Only XPS-like names get the XPS strategy.
            return !file.Name.IsXpsAlike()
                ? new DocumentContext(fileStream, new PdfDocumentStrategy())
                : new DocumentContext(fileStream, new XpsDocumentStrategy());
        }
    }
}
