/*
 * Declares how the view models are obtained: a panorama factory, a plan render view model wired to
 * panorama selection, annotation-creation and search, and an album plan selector.
 */
using Welletec.Pilot.Camera360.PlanRender;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360
{
    interface ICamera360ViewModelsCreator
    {
        IPanoramaFactory GetPanoramaFactory();

        PlanRenderViewModel CreatePlanRenderViewModel(
            IPanoramaImageSelector panoramaImageSelector, IAnnotationCreatedListener annotationCreatedListener, ISearchService searchService);

        AlbumPlanSelectorViewModel CreateAlbumPlanSelectorViewModel(IPlanViewUpdater planViewUpdater, IPanoramaImageSelector panoramaImageSelector);
    }
}
