/*
 * Shows a preview of a document object's file in a tab. DisplayFiles picks the first supported
 * file and builds a copy of the object that holds exactly the given files. It then gets a fresh
 * preview model from the document observer and gives it signature, annotation, barcode and
 * graphic-layer factories. The file is loaded after a 600 ms delay by a file load operation, and
 * its completion handler shows the result on the UI thread only if that operation is still the
 * current one. SetDocumentObserver must run before DisplayFiles, since the observer is used there
 * without a null check. When the preview is editable, a nested rotation saver writes the changed
 * document back to the object through a repository modifier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.DocumentPreview;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.Xps.Annotations;
using Welletec.Pilot.Client.Xps.Barcode;
using Welletec.Pilot.Client.Xps.GraphicLayer;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.DocumentComparer.Compare;

namespace Welletec.Pilot.Client.TabDocumentPreview
{
    internal class TabDocumentPreviewModel : PropertyChangedBase, IDocumentObservable, IRenderHostApp
    {
        /// <summary>
        /// Delay given to the lazily created delayed executor that schedules each file load.
        /// </summary>
        private static readonly TimeSpan OpenDocumentDelay = TimeSpan.FromMilliseconds(600);

        private readonly IContextWrapper _context;
        private readonly IMultiSelectManager _multiSelectManager;
        private readonly IDialogService _dialogService;
        private readonly ITitleChangeProvider _titleChangeProvider;
        private readonly IStatusBar _statusBar;
        private readonly ICompareManager _compareManager;
        private readonly IComparableTabProvider _comparableTabProvider;
        private readonly ITab _tab;
        private readonly IViewModelContext _viewModelContext;
        private readonly ILongProcessDialogManager _longProcessDialogManager;
        /// <summary>
        /// File currently chosen for display, or null when the object has no supported document or
        /// the display was cleared; the completion handler checks it before showing a loaded
        /// document.
        /// </summary>
        private INFile _currentDisplayFile;
        private IObject _selectedObject;
        private NodePoint _nodePoint;
        private IVersionableObjectNodeViewModel _selectedItem;
        /// <summary>
        /// Latest load operation; completion events from any other operation are ignored by
        /// comparing the sender against this field.
        /// </summary>
        private IFileLoadOperation _fileLoadOperation;
        private IDocumentObserver _documentObserver;
        private IPreviewModel _previewModel;
        private IDelayedExecutor _delayedExecutor;
        private IExtensionsObserver _extensionsObserver;
        /// <summary>
        /// Context of the document last shown; it is disposed before a new preview is set up and on
        /// Clear.
        /// </summary>
        private DocumentContext _documentContext;

        public TabDocumentPreviewModel(IContextWrapper context, IMultiSelectManager multiSelectManager, IDialogService dialogService,
            ITitleChangeProvider titleChangeProvider, IStatusBar statusBar, ICompareManager compareManager,
            IComparableTabProvider comparableTabProvider, ITab tab, IViewModelContext viewModelContext,
            ILongProcessDialogManager longProcessDialogManager, IExtensionsObserver extensionsObserver)
        {
            _context = context;
            _multiSelectManager = multiSelectManager;
            _dialogService = dialogService;
            _titleChangeProvider = titleChangeProvider;
            _statusBar = statusBar;
            _compareManager = compareManager;
            _comparableTabProvider = comparableTabProvider;
            _tab = tab;
            _viewModelContext = viewModelContext;
            _longProcessDialogManager = longProcessDialogManager;
            _extensionsObserver = extensionsObserver;
        }

        /// <summary>
        /// Rebuilds the preview for the given files: it picks the file, builds the preview model,
        /// configures it through InitPreview and then schedules the load through DisplayFile, in
        /// that order.
        /// </summary>
        public void DisplayFiles(IEnumerable<INFile> files, IObject obj, NodePoint point, bool isActual, bool isReadOnly)
        {
            _selectedObject = obj;
            _nodePoint = point;
            PObject objCopy = null;
            // The sequence is materialized once because it is enumerated twice, once for the file
            // lookup and once for cloning.
            var fileList = files as IList<INFile> ?? files.ToList();
            var fileToDisplay = GetDisplayedFile(fileList);

            if (fileToDisplay != null)
            {
                _currentDisplayFile = fileToDisplay;
                // The preview works on a copy of the object whose actual snapshot holds clones of
                // exactly the passed files; objCopy stays null when no supported file exists, so
                // InitPreview then sets no rotation saver and passes a null document object to the
                // factories.
                var dobjCopy = obj.Source.Clone();
                dobjCopy.ActualFileSnapshot.Files.Clear();
                dobjCopy.ActualFileSnapshot.Files.AddRange(fileList.Select(x => x.Clone()));
                objCopy = new PObject(obj.Id, _context.GetRepository(), _dialogService.UiThreadDispatcher);
                objCopy.Init(dobjCopy, true);
            }
            else
            {
                _currentDisplayFile = null;
            }

            var accessChecker = new AccessChecker(_context.GetRepository(), _dialogService.UiThreadDispatcher, obj);

            // Each call obtains a new preview model from the observer, which InitPreview
            // configures below; the file name passed is null when nothing can be displayed.
            _previewModel = _documentObserver.DocumentChanged(
                _currentDisplayFile?.Name,
                new BaseAnnotationProxy(),
                new PilotHostApp(XpsRenderType.History, _dialogService.UiThreadDispatcher),
                accessChecker,
                new DefaultHandlerReciever(),
                _longProcessDialogManager,
                new EmptySdkRenderCommandsExtender(),
                _context.GetRepository(),
                _context.GetExtensionsService(),
                _dialogService);

            _documentContext?.Dispose();

            InitPreview(objCopy, isActual, isReadOnly);

            DisplayFile(_currentDisplayFile);
        }

        /// <summary>
        /// Connects the observer to the extensions observer and the compare components; this must
        /// happen before DisplayFiles dereferences the observer.
        /// </summary>
        public void SetDocumentObserver(IDocumentObserver documentObserver)
        {
            _documentObserver = documentObserver;
            documentObserver.ExtensionsObserver = _extensionsObserver;
            documentObserver.InitComparableVariables(_compareManager, _comparableTabProvider, _tab);
        }

        /// <summary>
        /// Returns the first file whose name is a supported document type, or null if there is
        /// none, so the order of the list decides which file is shown.
        /// </summary>
        private static INFile GetDisplayedFile(IEnumerable<INFile> files)
        {
            return files.FirstOrDefault(f => f.Name.IsSupportedDocument());
        }


        public XpsRenderType AppType => XpsRenderType.Preview;

        public ICommand ToggleNavigationCommand { get; private set; }
        public string ToggleHintText { get; private set; }
        public string PrintTitle { get; private set; }

        /// <summary>
        /// Hides the progress bar, and cancels, disposes and drops the current load only while it
        /// is running; an operation in any other state stays referenced.
        /// </summary>
        public void CancelFileLoadOperation()
        {
            _statusBar.SetFileDownloadProgressVisible(false);

            // Without a load operation, only the progress bar is hidden.
            if (_fileLoadOperation == null)
            {
                return;
            }

            if (_fileLoadOperation != null && _fileLoadOperation.State == FileLoadOperationState.Running)
            {
                _fileLoadOperation.Cancel();
                _fileLoadOperation.Dispose();
                _fileLoadOperation = null;
            }
        }

        public void ClearDisplayedFile()
        {
            _currentDisplayFile = null;
            _selectedItem = null;
            _selectedObject = null;
            Clear(false);
        }

        /// <summary>
        /// Clears and drops the preview model, clears the observer with false whatever isClose is,
        /// and disposes the document context.
        /// </summary>
        public void Clear(bool isClose)
        {
            if (_previewModel != null)
            {
                _previewModel.Clear(isClose);
                _previewModel = null;
            }

            if (_documentObserver != null)
            {
                _documentObserver.Clear(false);
            }

            _documentContext?.Dispose();
        }

        public IContextThreadDispatcher GetDispatcher()
        {
            return _dialogService.UiThreadDispatcher;
        }

        /// <summary>
        /// Created on first use, so every scheduled load goes through one executor with the 600 ms
        /// delay.
        /// </summary>
        private IDelayedExecutor DelayedExecutor => _delayedExecutor ?? (_delayedExecutor = new DelayedExecutor(OpenDocumentDelay));

        /// <summary>
        /// Requires _previewModel to be set, as DisplayFiles does just before the call. A
        /// non-actual preview is always read-only: isActual false with isReadOnly false gives
        /// IsReadOnly true.
        /// </summary>
        internal void InitPreview(IObject currentDisplayedObject, bool isActual, bool isReadOnly)
        {
            _previewModel.IsActual = isActual;
            isReadOnly = !isActual || isReadOnly;
            _previewModel.IsReadOnly = isReadOnly;
            if ((isReadOnly) || (currentDisplayedObject == null))
            {
                // A rotation saver is set only for an editable preview of an existing object.
                _previewModel.SetRotationSaver(null);
            }
            else
            {
                _previewModel.SetRotationSaver(new RotationSaver(_context, _selectedObject));
            }
            var documentObject = currentDisplayedObject != null ? new DocumentObject(currentDisplayedObject, true) : null;
            var signatureFactory = new PilotSignatureFactory(_context, documentObject, _multiSelectManager, _multiSelectManager, _dialogService, _dialogService.UiThreadDispatcher, null);
            // Without an object, the annotation factory gets the default DateTime as the snapshot
            // creation time.
            var annotationFactory =
                new PilotAnnotationFactory(_context, _dialogService, documentObject,
                    new ChatControlProvider(new ExtensionChatControlsProvider(_viewModelContext)), 
                    currentDisplayedObject != null ? currentDisplayedObject.ActualFileSnapshot.Created : default);

            var barcodeLabelsFactory = new PilotBarcodeLabelsFactory(documentObject, _context,
                _dialogService.UiThreadDispatcher,
                _context.GetRepository().AsBackend());

            var graphicLayerFactory = new GraphicLayerFactory(documentObject, _context,
                _dialogService.UiThreadDispatcher);

            // The title is "{Id}" followed by the title for an object, the file name when only a
            // file is known, and otherwise empty; the same string is passed to SetFactories.
            PrintTitle = string.Empty;
            if (currentDisplayedObject != null)
            {
                PrintTitle = "{" + currentDisplayedObject.Id + "}" + currentDisplayedObject.Title;
            }
            else if (_currentDisplayFile != null)
            {
                PrintTitle = _currentDisplayFile.Name;
            }

            _previewModel.SetFactories(signatureFactory, annotationFactory, barcodeLabelsFactory, graphicLayerFactory, PrintTitle);
        }

        /// <summary>
        /// Updates the tab title when an item is selected, then schedules a delayed load of the
        /// file; a null file stops after the title step.
        /// </summary>
        private void DisplayFile(INFile fileToDisplay)
        {
            if (_selectedItem != null)
            {
                _titleChangeProvider.ChangeTitle(Icons.Instance.DocumentsIcon, _selectedItem.Title, _selectedItem.Version);
            }

            _currentDisplayFile = fileToDisplay;

            if (_currentDisplayFile == null)
            {
                return;
            }

            // The lambda runs later, so it captures this local instead of reading the field, which
            // may have changed by then.
            var copy = _currentDisplayFile;

            DelayedExecutor.Schedule(() =>
            {
                var factory = _context.GetFileLoadOperationFactory();
                // The new operation is stored before the old one is cancelled, so if the old one's
                // Completed still fires it fails the current-operation check and its result is
                // dropped.
                var previousOperation = _fileLoadOperation;
                _fileLoadOperation = factory.Create(copy);
                if (previousOperation != null && previousOperation.State == FileLoadOperationState.Running)
                {
                    previousOperation.Cancel();
                    previousOperation.Dispose();
                }
                _fileLoadOperation.Completed += OnFileLoadFileLoadOperationCompleted;
                _fileLoadOperation.Progress += _statusBar.OnFileLoadOperationProgress;
                // The progress bar is hidden again by the completion handler or by
                // CancelFileLoadOperation.
                _statusBar.SetFileDownloadProgressVisible(true);
                _fileLoadOperation.Start();
            });
        }

        private void OnFileLoadFileLoadOperationCompleted(object sender,
            FileLoadOperationCompletedEventArgs e)
        {
            var loadOperation = (IFileLoadOperation)sender;
            // Unsubscribes at once, so no later events from this operation reach the status bar or
            // this handler.
            loadOperation.Completed -= OnFileLoadFileLoadOperationCompleted;
            loadOperation.Progress -= _statusBar.OnFileLoadOperationProgress;

            // A result from an operation that was cancelled, or that a newer load has replaced, is
            // not shown.
            if (loadOperation != _fileLoadOperation)
            {
                return;
            }

            // The preview model and a copy of the node point are captured before switching to the
            // UI thread, so the UI work uses the values of this moment even if DisplayFiles or
            // Clear replace the fields meanwhile.
            var currentDocumentPreviewModel = _previewModel;
            NodePoint nodePoint = null;

            if (_nodePoint != null)
            {
                nodePoint = new NodePoint(_nodePoint);
            }

            _dialogService.OnUiThreadAsync(() =>
            {
                _statusBar.SetFileDownloadProgressVisible(false);

                // Null when the preview model had already been cleared before the load completed.
                if (currentDocumentPreviewModel == null)
                {
                    return;
                }

                // The file may have been cleared during the load; a successful load then only
                // clears the preview without an error message, while a failed load clears it and
                // shows the error.
                if (loadOperation.IsCompletedSuccessfully() && _currentDisplayFile != null)
                {
                    // The new context is kept so the next DisplayFiles or Clear disposes it.
                    _documentContext = e.ToDocumentContext();
                    currentDocumentPreviewModel.Show(_documentContext, null);

                    if (nodePoint != null)
                    {
                        currentDocumentPreviewModel.SetNodeToShow(nodePoint);
                    }
                }
                else
                {
                    currentDocumentPreviewModel.Clear(false);

                    if (loadOperation.IsCompletedSuccessfully())
                    {
                        return;
                    }

                    currentDocumentPreviewModel.ShowErrorMessage();
                }
            });
        }

        /// <summary>
        /// Saves a changed document back to the object given at creation; DisplayFiles passes the
        /// original object here, not the preview copy.
        /// </summary>
        private class RotationSaver : IRotationSaver
        {
            private readonly IContext _ctx;
            private readonly IObject _selectedObject;

            public RotationSaver(IContext ctx, IObject selectedObject)
            {
                _ctx = ctx;
                _selectedObject = selectedObject;
            }

            public void SaveRotation(DocumentContext docContext)
            {
                // The edit is collected on a new modifier and only takes effect when Apply runs at
                // the end.
                var modifier = _ctx.GetRepository().NewModifier();
                var k = modifier.EditObject(_selectedObject.Id);
                var xpsStream = docContext.ModifyStream(DocumentUsageArea.Original);
                // Signatures and their definitions are removed from the original stream before it
                // is copied, so the uploaded file carries none of them.
                XpsSignatureHelper.RemoveSignaturesAndDefinitions(xpsStream);
                var streamToSend = IoUtils.CreateMemoryStream(xpsStream);
                // The file to replace is the first supported document of the object's actual
                // snapshot; the method relies on one existing, and it keeps that file's name and
                // timestamps.
                var f = GetDisplayedFile(_selectedObject.ActualFileSnapshot.Files);
                var docInfo = new DocumentInfo(f.Name, () => streamToSend, f.Created, f.Accessed, f.Modified);
                var fileStorage = _ctx.GetFileStorage();
                // Adding under the same name replaces the existing file rather than adding a
                // second one.
                k.AddOrReplaceFile(docInfo, docInfo.Name, fileStorage);
                modifier.Apply();
            }
        }
    }
}
