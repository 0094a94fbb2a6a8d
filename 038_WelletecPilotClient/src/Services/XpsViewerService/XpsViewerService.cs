/*
 * Wraps the given tab host in a new XpsViewerTab on every call and keeps no state.
 */
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client.Services.XpsViewerService
{
    public class XpsViewerService : IXpsViewerService
    {
        public IXpsViewerTab GetXpsViewerTab(TabHostViewModel tabHostModel)
        {
            return new XpsViewerTab(tabHostModel);
        }
    }
}
