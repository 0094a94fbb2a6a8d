/*
 * Creates an XPS viewer for a document from a context menu and an annotation handler. It returns
 * both the viewer's WPF element and its viewer interface.
 */
using System;
using System.Windows;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.ClientCore
{
    public interface IXpsViewerFactory
    {
        Tuple<FrameworkElement, IXpsViewer> GetViewer(Guid documentId, IMenu<XpsRenderClickPointContext> contextMenu, IXpsAnnotationHandler annotationCallback);
    }
}
