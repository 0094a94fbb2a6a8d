/*
 * Adorner contract that joins access-change listening with the markup and XPS adorner roles. It
 * exposes its annotation, its width and height, a settable loaded handler, and flags for loaded
 * and new-unsaved.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.XpsViewer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Annotations.Interfaces
{
    public interface IBaseAdorner : IAccessChangedListener, IMarkupAnnotationAdorner, IXpsAnnotationAdorner
    {
        AnnotationContainerWithAttributes Annotation { get; }
        EventHandler AdornerLoaded { get; set; }
        double AdornerWidth { get; }
        double AdornerHeight { get; }
        bool IsAdornerLoaded { get; }
        bool IsNewUnsaved { get; }
    }
}
