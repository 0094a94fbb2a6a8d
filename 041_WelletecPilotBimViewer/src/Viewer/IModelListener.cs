/*
 * Receives viewer lifecycle notifications for opened, loaded and closed, each with the
 * IModelViewer involved.
 */
using Welletec.Pilot.Bim.SDK.ModelViewer;

namespace Welletec.Pilot.BimViewer.Viewer
{    
    public interface IModelListener
    {
        void OnModelOpened(IModelViewer modelViewer);
        void OnModelLoaded(IModelViewer modelViewer);
        void OnModelClosed(IModelViewer modelViewer);
    }
}
