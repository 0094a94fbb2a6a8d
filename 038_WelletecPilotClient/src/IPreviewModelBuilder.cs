/*
 * Internal builder that produces an XpsRenderViewModel for a document from the projections
 * repository, a click-point context menu, an annotation handler and the extensions service.
 */
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client
{
    internal interface IPreviewModelBuilder
    {
        XpsRenderViewModel Build(Welletec.Pilot.ProjectionsRepository.IObject document, IProjectionsRepository repository, IMenu<XpsRenderClickPointContext> contextMenu, IXpsAnnotationHandler annotationCallback, IExtensionsService extensionsService);
    }
}
