/*
 * Factory for document views. GetDocumentView builds a DocumentUserControl for a named document
 * from the services passed to it, including an annotation proxy, render host, compare manager,
 * tab, fullscreen store, access checker, dialog services, repository and extensions service. The
 * extensions observer is a settable property, so it is assigned on the factory rather than passed
 * with each call.
 */
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.FullscreenView;
using Welletec.Pilot.Common;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.DocumentPreview
{
    public interface IDocumentContainerFactory
    {
        DocumentUserControl GetDocumentView(string documentName, IAnnotationProxy annotationProxy, IRenderHostApp renderHostApp, ICompareManager compareManager, IComparableTabProvider provider, ITab tab, IFullscreenContextStore fullscreenContextStore, IAccessChecker accessChecker, IHandlerReciever handlerReciever, ILongProcessDialogManager longProcessDialogManager, ISdkRenderCommandsExtender sdkRenderCommandsExtender, IProjectionsRepository repository, IExtensionsService extensionsService, IDialogService dialogService);
        IExtensionsObserver ExtensionsObserver { get; set; }
    }
}
