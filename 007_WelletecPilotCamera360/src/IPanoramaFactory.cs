/*
 * Builds the panorama view models: one for an existing remark at a given version, the panorama
 * control wired to remark visibility and annotation creation, a new remark of a given type at a 3D
 * point under a parent, and versions.
 */
using System;
using Welletec.Pilot.Camera360.Panorama;
using Welletec.Pilot.Camera360.PlanRender;
using Welletec.Pilot.SDK;
using System.Windows.Media.Media3D;

namespace Welletec.Pilot.Camera360
{
    interface IPanoramaFactory
    {
        PanoramaRemarkViewModel PanoramaRemarkViewModel(IDataObject remark, IRemarksListUpdater remarksListUpdater, DateTime version);
        PanoramaControlViewModel CreatePanoramaControlViewModel(IRemarksVisibilityService remarksVisibilityService, IAnnotationCreatedListener annotationCreatedListener);
        NewPanoramaRemarkViewModel NewPanoramaRemarkViewModel(IType type, Point3D point, IDataObject parent, IRemarksListUpdater remarksListUpdater);
        VersionsViewModel CreateVersionsViewModel();
    }
}
