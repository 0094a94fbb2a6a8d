using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.FullscreenView;
using Welletec.Pilot.Client.Xps.Print;
using Welletec.Pilot.Common;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.DocumentPreview
{
    /// <summary>
    /// Makes the document views of the previews (the document preview, the fullscreen view, the
    /// extensions' document view): each a comparable XPS preview model in an XpsDocumentContainer.
    /// Annotations are handled on the dispatcher given here; printing goes through the print
    /// handlers of the extensions observer set on the factory.
    /// </summary>
    public class DocumentContainerFactory : IDocumentContainerFactory
    {
        private readonly IContextThreadDispatcher _dispatcher;

        public DocumentContainerFactory(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public IExtensionsObserver ExtensionsObserver { get; set; }

        public DocumentUserControl GetDocumentView(string documentName, IAnnotationProxy annotationProxy, IRenderHostApp renderHostApp, ICompareManager compareManager, IComparableTabProvider provider, ITab tab, IFullscreenContextStore fullscreenContextStore, IAccessChecker accessChecker, IHandlerReciever handlerReciever, ILongProcessDialogManager longProcessDialogManager, ISdkRenderCommandsExtender sdkRenderCommandsExtender, IProjectionsRepository repository, IExtensionsService extensionsService, IDialogService dialogService)
        {
            // The extensions' annotation adorners come through the commands extender.
            var annotationHandler = new AnnotationHandler(accessChecker, _dispatcher, sdkRenderCommandsExtender?.GetSdkRenderHandler(), repository);
            var previewModel = new ComparableXpsPreviewModel(annotationHandler,
                new SignatureHandler(dialogService),
                new PilotPrintDialogFactory(new SdkPrintHandler(ExtensionsObserver)),
                annotationProxy, renderHostApp, compareManager, provider, tab, accessChecker, handlerReciever,
                ContextWrapper.Instance?.GetClientFeatures() ?? ClientFeatures.None, longProcessDialogManager, sdkRenderCommandsExtender,
                dialogService, repository, extensionsService);

            // With a fullscreen context the toolbar gets its fullscreen button, as the viewer's has.
            if (fullscreenContextStore != null)
            {
                var fullscreenCommand = fullscreenContextStore.FullscrenModeEnabled
                    ? fullscreenContextStore.FullScreenOffCommand
                    : fullscreenContextStore.FullScreenOnCommand;
                previewModel.XpsRenderViewModel.ToolbarManager.AddToolbarButton(
                    new ToolbarItem(fullscreenCommand) { AutomationId = "fullScreenToolbarButton" }, true, false);
            }

            return new XpsDocumentContainer(previewModel);
        }
    }
}
