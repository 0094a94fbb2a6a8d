/*
 * Creates extension document views for objects. The provider holds shared services from its
 * constructor and receives the extensions service through Initialize. For each
 * GetDocumentViewControl call, it builds a fresh ViewDependencies set bound to that object and
 * passes it to a new ExtensionDocumentViewControl. The set includes an access checker, an
 * annotation proxy, a compare manager and a render host, among others. ExtensionRenderHostApp
 * gives the renderer the SDK viewer type and the UI dispatcher.
 */
using System;

using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.Client.DocumentPreview;
using Welletec.Pilot.Client.Xps.GraphicLayer;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.DocumentComparer;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.Client.Xps;

namespace Welletec.Pilot.Client.Extensions
{
    internal class ExtensionDocumentViewControlProvider : IDocumentViewControlProvider
    {
        private IMultiSelectManager _multiSelectManager;
        private IContextWrapper _context;
        private IDocumentContainerFactory _factory;
        private IViewModelContext _viewModelContext;
        private IDialogService _dialogService;
        /// <summary>
        /// This is set only by Initialize; until Initialize is called, views receive a null
        /// ExtensionsService.
        /// </summary>
        private IExtensionsService _extensionsService;

        public ExtensionDocumentViewControlProvider(IViewModelContext viewModelContext, IDocumentContainerFactory factory, IDialogService dialogService,
            IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
            _multiSelectManager = multiSelectManager;
            _context = context;
            _factory = factory;
            _viewModelContext = viewModelContext;
            _dialogService = dialogService;
        }

        public void Initialize(IExtensionsService extensionsService)
        {
            _extensionsService = extensionsService;
        }

        public IDocumentViewControl GetDocumentViewControl(Guid objectId)
        {
            // The object is read from the view model context's repository. The view's context
            // wrapper is the separate _context.
            var repository = _viewModelContext.Context.GetRepository();
            var obj = repository.GetObject(objectId);

            // One access checker is used both directly and inside the annotation proxy, so both
            // check against the same object.
            var accessChecker = new AccessChecker(repository, _dialogService.UiThreadDispatcher, obj);

            var dependencies = new ViewDependencies
            {
                AccessChecker = accessChecker,
                AnnotationProxy = new AnnotationProxy(repository, _viewModelContext.DialogService.UiThreadDispatcher,
                    objectId, _viewModelContext, accessChecker),
                ExtensionRenderHostApp = new ExtensionRenderHostApp(_viewModelContext.DialogService.UiThreadDispatcher),
                CompareManager = new CompareManager(new PageAnalyzer(), _viewModelContext.DialogService.UiThreadDispatcher),
                HandlerReceiver = new DefaultHandlerReciever(),
                LongProcessDialogManager = new LongProcessDialogManager(_viewModelContext.DialogService),
                SdkRenderCommandsExtender = new SdkRenderCommandsExtender(_viewModelContext.ExtensionsObserver, obj),
                ExtensionsService = _extensionsService,
                MultiSelectManager = _multiSelectManager
            };
            return new ExtensionDocumentViewControl(objectId, _factory, repository, _viewModelContext, _context,
                dependencies);
        }

        public IFile GetDisplayedFile(IFilesSnapshot snapshot)
        {
            // The snapshot is converted to data classes and the same displayed-file rule as the
            // view control is applied. The result is null when no file qualifies.
            var file = DocumentObject.GetDisplayedFile(DataObjects.Convert(snapshot).Files);
            if (file == null) return null;
            return DataObjects.Create(file);
        }
    }

    /// <summary>
    /// Tells the renderer it runs as the SDK viewer. It offers no navigation toggle command and an
    /// empty hint text.
    /// </summary>
    sealed class ExtensionRenderHostApp : IRenderHostApp
    {
        readonly IContextThreadDispatcher dispatcher;
        public ExtensionRenderHostApp(IContextThreadDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public XpsRenderType AppType
        {
            get { return XpsRenderType.SdkViewer; }
        }

        public global::System.Windows.Input.ICommand ToggleNavigationCommand
        {
            get { return null; }
        }

        public string ToggleHintText
        {
            get { return String.Empty; }
        }

        public IContextThreadDispatcher GetDispatcher()
        {
            return dispatcher;
        }
    }
}
