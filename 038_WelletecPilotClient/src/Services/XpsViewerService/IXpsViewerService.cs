/*
 * Returns the XPS viewer tab for a given TabHostViewModel, the same per-host lookup the document
 * explorer service uses.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.Services.XpsViewerService
{
    public interface IXpsViewerService
    {
        IXpsViewerTab GetXpsViewerTab(TabHostViewModel tabHostModel);
    }
}
