/*
 * Wraps one XpsRenderViewModel, which it builds itself, and forwards nearly every property, event
 * and call to it, so a host deals with a single preview object. The constructor hands the compare
 * manager to the render model only for a comparable preview, and wraps the annotation handler in
 * an AnnotationsTabViewModel when one is given. Showing a document first points the signature
 * handler at the new context and then lets the render model load it. The print command re-checks
 * whether it can run each time the render model reports a loaded document and each time the
 * preview is cleared. The printing members answer the print dialog, which this model passes itself
 * to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Documents;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;
using IPrintable = Welletec.Pilot.XpsRender.Printer.PrinterSettings.IPrintable;

namespace Welletec.Pilot.XpsRender.Viewer
{
    /// <summary>
    /// The preview of a document: its XpsRenderViewModel (the viewer) with the annotations of the
    /// given handler, the signature panel, printing of the shown document and the services the
    /// host hands in. What it shows and how is the render model's; this model passes it on.
    /// </summary>
    public class XpsPreviewModel : IPreviewModel, IXpsPrintable
    {
        /// <summary>
        /// May be null; every use goes through a null check. It is disposed only by Clear(isClose:
        /// true).
        /// </summary>
        private readonly SignatureHandler _signatureHandler;
        /// <summary>
        /// When null, CanPrint is always false, so the print command never becomes available.
        /// </summary>
        private readonly IPrintDialogFactory _printDialogFactory;
        private readonly IRenderHostApp _hostApp;
        private readonly IProjectionsRepository _repository;
        private readonly IExtensionsService _extensionsService;
        private readonly IClientCommandProvider _clientCommandProvider;
        /// <summary>
        /// Built once in the constructor with CanPrint as its can-execute test; the loaded event
        /// and Clear make it re-evaluate that test.
        /// </summary>
        private readonly DelegateCommand _printCommand;

        /// <summary>
        /// This model stores no subscriptions. Add and remove go straight to the render model
        /// created in the constructor, so a handler sees whatever sender the render model raises
        /// with.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => XpsRenderViewModel.PropertyChanged += value;
            remove => XpsRenderViewModel.PropertyChanged -= value;
        }

        /// <summary>
        /// Also held by the render model; a handler added here and removed through the render model
        /// is the same subscription.
        /// </summary>
        public event EventHandler<DocumentRotatedEventArgs> DocumentRotatedEventHandler
        {
            add => XpsRenderViewModel.DocumentRotatedEventHandler += value;
            remove => XpsRenderViewModel.DocumentRotatedEventHandler -= value;
        }

        public event EventHandler DocumentComparingStartedEventHandler
        {
            add => XpsRenderViewModel.DocumentComparingStartedEventHandler += value;
            remove => XpsRenderViewModel.DocumentComparingStartedEventHandler -= value;
        }

        public event EventHandler DocumentIsSignedOrHasBarcode
        {
            add => XpsRenderViewModel.DocumentIsSignedOrHasBarcode += value;
            remove => XpsRenderViewModel.DocumentIsSignedOrHasBarcode -= value;
        }

        public event EventHandler SavingChanges
        {
            add => XpsRenderViewModel.SavingChanges += value;
            remove => XpsRenderViewModel.SavingChanges -= value;
        }

        /// <summary>
        /// Delegates with isComparable false, so the compare manager given here never reaches the
        /// render model.
        /// </summary>
        public XpsPreviewModel(AnnotationHandler annotationHandler, SignatureHandler signatureHandler,
            IPrintDialogFactory printDialogFactory, IAnnotationProxy annotationProxy, IRenderHostApp hostApp,
            ICompareExecutor compareManager, IAccessChecker accessChecker, IHandlerReciever handlerReciever,
            ClientFeatures clientFeatures, ILongProcessDialogManager longProcessDialogManager,
            ISdkRenderCommandsExtender sdkRenderCommandsExtender, IProjectionsRepository repository,
            IExtensionsService extensionsService, IClientCommandProvider clientCommandProvider)
            : this(annotationHandler, signatureHandler, printDialogFactory, annotationProxy, hostApp, compareManager,
                accessChecker, handlerReciever, clientFeatures, longProcessDialogManager, sdkRenderCommandsExtender,
                repository, extensionsService, clientCommandProvider, false)
        {
        }

        /// <summary>
        /// isComparable: the preview takes part in comparing versions (its render model's
        /// comparison goes to the compare manager given).
        /// </summary>
        public XpsPreviewModel(AnnotationHandler annotationHandler, SignatureHandler signatureHandler,
            IPrintDialogFactory printDialogFactory, IAnnotationProxy annotationProxy, IRenderHostApp hostApp,
            ICompareExecutor compareManager, IAccessChecker accessChecker, IHandlerReciever handlerReciever,
            ClientFeatures clientFeatures, ILongProcessDialogManager longProcessDialogManager,
            ISdkRenderCommandsExtender sdkRenderCommandsExtender, IProjectionsRepository repository,
            IExtensionsService extensionsService, IClientCommandProvider clientCommandProvider, bool isComparable)
        {
            AnnotationHandler = annotationHandler;
            _signatureHandler = signatureHandler;
            _printDialogFactory = printDialogFactory;
            _hostApp = hostApp;
            _repository = repository;
            _extensionsService = extensionsService;
            _clientCommandProvider = clientCommandProvider;
            IsComparable = isComparable;
            // A preview that is not comparable gets a render model with no compare executor, so
            // the render model's RestartCompare does nothing.
            XpsRenderViewModel = new XpsRenderViewModel(hostApp, isComparable ? compareManager : null, accessChecker,
                annotationProxy, clientFeatures, sdkRenderCommandsExtender);
            // Without a handler no annotation tab is built, and AnnotationViewModel stays whatever
            // the render model holds (null at first).
            if (annotationHandler != null)
            {
                // The assignment runs through the forwarding property into the render model's
                // setter. No document is loaded yet, so that setter only stores the model and
                // applies the current read-only flag. The dispatcher is null when there is no host
                // app.
                AnnotationViewModel = new AnnotationsTabViewModel(annotationHandler, repository, annotationProxy, hostApp?.GetDispatcher());
            }
            _printCommand = new DelegateCommand(Print, CanPrint) { Caption = Properties.Resources.Print };
            // A finished load is the point where CanPrint can turn true, so the command is told to
            // re-query then.
            XpsRenderViewModel.OnDocumentLoaded += (s, e) => _printCommand.RaiseCanExecuteChanged();
        }

        public XpsRenderViewModel XpsRenderViewModel { get; }

        public AnnotationHandler AnnotationHandler { get; }

        public bool IsComparable { get; }

        public DelegateCommand PrintCommand => _printCommand;

        /// <summary>
        /// Stored in the render model; its setter clears the previous model before replacing it and
        /// ignores the same instance.
        /// </summary>
        public IAnnotationViewModel AnnotationViewModel
        {
            get => XpsRenderViewModel.AnnotationViewModel;
            set => XpsRenderViewModel.AnnotationViewModel = value;
        }

        public ISignatureViewModel SignatureViewModel
        {
            get => XpsRenderViewModel.SignatureViewModel;
            set => XpsRenderViewModel.SignatureViewModel = value;
        }

        public BarcodeLabelContent BarcodeLabelsContent => XpsRenderViewModel.BarcodeLabelsContent;

        /// <summary>
        /// The getter reads only the render model. The setter also pushes the flag to the
        /// annotation handler, when there is one, so both agree.
        /// </summary>
        public bool IsActual
        {
            get => XpsRenderViewModel.IsActual;
            set
            {
                XpsRenderViewModel.IsActual = value;
                if (AnnotationHandler != null)
                    AnnotationHandler.IsActual = value;
            }
        }

        public bool IsReadOnly
        {
            get => XpsRenderViewModel.IsReadOnly;
            set => XpsRenderViewModel.IsReadOnly = value;
        }

        public bool IsLoading => XpsRenderViewModel.IsLoading;

        public bool IsErrorOccurred => XpsRenderViewModel.IsErrorOccurred;

        public XpsRenderType RenderType => XpsRenderViewModel.RenderType;

        /// <summary>
        /// The render model is itself the SDK surface; no separate object is made.
        /// </summary>
        public IXpsViewerSdk XpsViewerSdk => XpsRenderViewModel;

        public int SelectedTabIndex
        {
            get => XpsRenderViewModel.SelectedTabIndex;
            set => XpsRenderViewModel.SelectedTabIndex = value;
        }

        /// <summary>
        /// Write-only: it only asks the render model to expand or collapse its tab control.
        /// </summary>
        public bool RequestTabControlExpansion
        {
            set => XpsRenderViewModel.RequestTabControlExpansion = value;
        }

        public void AddUpdateMask(EUpdateFlag mask) => XpsRenderViewModel.AddUpdateMask(mask);

        /// <summary>
        /// The signature handler gets the new context before loading starts. The load then runs
        /// asynchronously in the render model in its last used render mode.
        /// </summary>
        public void Show(DocumentContext context, Action<Task> loadingCallback = null)
        {
            _signatureHandler?.SetDocument(context);
            XpsRenderViewModel.Show(context, loadingCallback);
        }

        /// <summary>
        /// Same as the other overload, but the render model remembers this mode for later reloads
        /// and page filtering.
        /// </summary>
        public void Show(DocumentContext context, RenderMode renderMode, Action<Task> loadingCallback = null)
        {
            _signatureHandler?.SetDocument(context);
            XpsRenderViewModel.Show(context, renderMode, loadingCallback);
        }

        /// <summary>
        /// Shows the prepared pages at once, with no background load; the signature handler is not
        /// pointed at this context.
        /// </summary>
        public void ShowPrintPreview(List<FixedPage> visuals, DocumentContext context) => XpsRenderViewModel.ShowPrintPreview(visuals, context);

        public void ShowErrorMessage() => XpsRenderViewModel.ShowErrorMessage();

        public bool IsNeedToReloadDocumentContext() => XpsRenderViewModel.IsNeedToReloadDocumentContext();

        public void PreventChangesLost(Action bringIntoView = null) => XpsRenderViewModel.PreventChangesLost(bringIntoView);

        /// <summary>
        /// Clears the viewer; on close the signature handler is let go too.
        /// </summary>
        public virtual void Clear(bool isClose = false)
        {
            // Clearing the render model drops its context and loaded state, so CanPrint turns
            // false right after.
            XpsRenderViewModel.Clear(isClose);
            // Lets a bound print button grey out now that nothing is shown.
            _printCommand.RaiseCanExecuteChanged();
            // The handler is disposed only on close, so a plain clear can be followed by another
            // Show with the same handler.
            if (isClose)
                _signatureHandler?.Dispose();
        }

        public void OnWindowsLocationChanged() => XpsRenderViewModel.OnWindowsLocationChanged();

        public void SetNodeToShow(NodePoint nodePoint) => XpsRenderViewModel.SetNodeToShow(nodePoint);

        public void AddTab(object tabItem) => XpsRenderViewModel.AddTab(tabItem);

        public void SetTextLabels(TextLabelList list) => XpsRenderViewModel.SetTextLabels(list);

        public void SetBarcode(string text) => XpsRenderViewModel.SetBarcode(text);

        public void SetRotationSaver(IRotationSaver rotationSaver) => XpsRenderViewModel.SetRotationSaver(rotationSaver);

        public void SetFactories(ISignatureFactory signatureFactory, IAnnotationFactory annotationFactory, IBarcodeLabelsFactory barcodeLabelsFactory, IGraphicLayerFactory graphicLayerFactory, string printTitle)
        {
            // The annotation handler and signature handler get their factories first. The
            // signature handler is given the signature view model as its loaded listener only if
            // that model implements ISignaturesLoadedListener; otherwise it gets null.
            AnnotationHandler?.SetFactory(annotationFactory);
            _signatureHandler?.SetFactory(signatureFactory, SignatureViewModel as ISignaturesLoadedListener);
            // The render model keeps the graphic layer and barcode label factories and the print
            // title from these arguments.
            XpsRenderViewModel.SetFactories(signatureFactory, annotationFactory, barcodeLabelsFactory, graphicLayerFactory, printTitle);
        }

        public void LoadSettings() => XpsRenderViewModel.LoadSettings();

        public void SaveSettings() => XpsRenderViewModel.SaveSettings();

        public void GoToBookmark() => XpsRenderViewModel.GoToBookmark();

        public void PresetScrollPosition(ScrollPosition scrollPosition) => XpsRenderViewModel.PresetScrollPosition(scrollPosition);

        public void ApplyScrollPosition(ScrollPosition scrollPosition) => XpsRenderViewModel.ApplyScrollPosition(scrollPosition);

        public void OnSavingChanges() => XpsRenderViewModel.OnSavingChanges();

        public void SetAnnotationsFilter(string caption, string searchString) => XpsRenderViewModel.SetAnnotationsFilter(caption, searchString);

        #region Printing

        private bool CanPrint()
        {
            // All three must hold: a factory, a finished load and a context. For example, during a
            // reload IsLoaded is false, so printing is off until the new document is shown.
            return _printDialogFactory != null && XpsRenderViewModel.IsLoaded && XpsRenderViewModel.Context != null;
        }

        /// <summary>
        /// Opens the print dialog of the factory for the shown document.
        /// </summary>
        private void Print()
        {
            // Checked again because the command can be executed without its can-execute test
            // having been re-queried since the state changed.
            if (!CanPrint())
                return;
            // The model passes itself as the IXpsPrintable, so the dialog reads pages, title,
            // streams and annotations through the members below.
            var dialog = _printDialogFactory.CreateView(this, _repository, _hostApp?.GetDispatcher(), _extensionsService, _clientCommandProvider);
            // Modal: the call returns only when the dialog closes.
            dialog.ShowDialog();
        }

        public int PageCount => XpsRenderViewModel.PageCount;

        /// <summary>
        /// The page the render model's viewer reports as shown now.
        /// </summary>
        public int ViewPageNumber => XpsRenderViewModel.DocumentViewer.ViewPageNumber;

        public string PrintTitle => XpsRenderViewModel.PrintTitle;

        /// <summary>
        /// Only an XPS document prints as vector; other documents go as the renderer's images.
        /// </summary>
        public bool SupportsVectorPrinting => XpsRenderViewModel.Context?.Strategy is XpsDocumentStrategy;

        /// <summary>
        /// Returns the context's stream for the Original usage area, read synchronously and wrapped
        /// in a finished task. It needs a context, which CanPrint makes sure of before the dialog
        /// opens.
        /// </summary>
        public Task<Stream> GetInjectedStreamAsync(IPrintable printable)
        {
            return Task.FromResult(XpsRenderViewModel.Context.GetStream(DocumentUsageArea.Original));
        }

        public DocumentContext GetDocumentContext()
        {
            return XpsRenderViewModel.Context;
        }

        public Task<ITilesManager> CreatePrintTilesManagerAsync(Stream printedStream)
        {
            // The strategy is read on the calling thread before the pool task starts, so a later
            // Clear that sets Context to null does not reach the running task.
            var strategy = XpsRenderViewModel.Context.Strategy;
            // The tiles manager for the printed stream is built off the calling thread; the caller
            // awaits it.
            return Task.Run(() => strategy.CreatePrintTilesManager(printedStream));
        }

        /// <summary>
        /// The markups of the handler's annotations, printed over the pages; none without a handler.
        /// </summary>
        public Task<List<AnnotationContainer>> GetAnnotationsAsync()
        {
            // Flattens all markups of all annotations. For example, annotations with 3 and 1
            // markups give a list of 4. Without a handler, or when GetAnnotations returns null,
            // the task's result is null rather than an empty list.
            var annotations = AnnotationHandler?.GetAnnotations();
            return Task.FromResult(annotations?.SelectMany(a => a.Markups).ToList());
        }

        public List<GraphicLayerElement> GetGraphicLayerElements()
        {
            // A copy, so the print dialog's list does not change when elements are later drawn or
            // removed.
            return XpsRenderViewModel.GraphicLayerElements.ToList();
        }

        /// <summary>
        /// The shown document stays its host's; printing lets nothing go.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
