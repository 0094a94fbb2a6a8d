/*
 * Asynchronously copies the structure under one data object into another. The root to copy and the
 * destination parent are passed separately.
 */
using Welletec.Pilot.SDK;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ModelViewer;
using ResBimViewer = Welletec.Pilot.BimViewer.Properties.Resources;

namespace Welletec.Pilot.BimViewer.Viewer.BrowserControl
{
    public interface ICopyStructureService
    {
        Task CopyStructureAsync(IDataObject rootElementToCopy, IDataObject parentToPasteIn);
    }
}
