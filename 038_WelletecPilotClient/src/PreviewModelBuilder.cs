using System.Windows;
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Builds the view model of the XPS viewer that extensions embed (XpsViewerFactory): the
    /// document's render with its access checker and annotations, the extension's annotation
    /// callback drawing the annotation adorners and its menu filling the render's context menu.
    /// The model shows nothing yet; the extension shows the document through it.
    /// </summary>
    internal class PreviewModelBuilder : IPreviewModelBuilder
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly IContextWrapper _context;

        public PreviewModelBuilder(IViewModelContext viewModelContext, IContextWrapper context)
        {
            _viewModelContext = viewModelContext;
            _context = context;
        }

        public XpsRenderViewModel Build(IObject document, IProjectionsRepository repository, IMenu<XpsRenderClickPointContext> contextMenu, IXpsAnnotationHandler annotationCallback, IExtensionsService extensionsService)
        {
            var dispatcher = _viewModelContext.DialogService.UiThreadDispatcher;
            // One access checker serves the render and the annotation proxy, as in the previews.
            var accessChecker = new AccessChecker(repository, dispatcher, document);
            var annotationProxy = new AnnotationProxy(repository, dispatcher, document.Id, _viewModelContext, accessChecker);
            var commandsExtender = new ViewerCommandsExtender(contextMenu,
                annotationCallback == null ? null : new AnnotationCallbackWrapper(annotationCallback));

            var model = new XpsRenderViewModel(new PilotHostApp(XpsRenderType.XpsViewerBuiltInViaSdk, dispatcher), null,
                accessChecker, annotationProxy, _context.GetClientFeatures(), commandsExtender);
            var annotationHandler = new AnnotationHandler(accessChecker, dispatcher, commandsExtender.GetSdkRenderHandler(), repository);
            model.AnnotationViewModel = new AnnotationsTabViewModel(annotationHandler, repository, annotationProxy, dispatcher);
            return model;
        }

        /// <summary>
        /// The extension's menu fills the render's context menu for the clicked point; its
        /// annotation callback is the render handler. The rest adds nothing.
        /// </summary>
        private class ViewerCommandsExtender : EmptySdkRenderCommandsExtender, ISdkRenderCommandsExtender
        {
            private readonly IMenu<XpsRenderClickPointContext> _contextMenu;
            private readonly ISdkRenderHandler _renderHandler;

            public ViewerCommandsExtender(IMenu<XpsRenderClickPointContext> contextMenu, ISdkRenderHandler renderHandler)
            {
                _contextMenu = contextMenu;
                _renderHandler = renderHandler;
            }

            public new void ExtendXpsRenderContextMenuCommands(IContextMenuBuilder contextMenuBuilder, Point clickPoint, int pageNumber)
            {
                if (_contextMenu == null)
                    return;
                var context = new XpsRenderClickPointContext(clickPoint, pageNumber);
                using (var builder = new PluginMenuBuilder<XpsRenderClickPointContext>(contextMenuBuilder, _contextMenu, context))
                {
                    _contextMenu.Build(builder, context);
                }
            }

            public new ISdkRenderHandler GetSdkRenderHandler()
            {
                return _renderHandler;
            }
        }
    }
}
