/*
 * Asynchronously copies the structure under one data object into another parent data object.
 */
using System.Threading.Tasks;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab.CopyStructureService
{
    public interface ICopyStructureService
    {
        Task CopyStructureAsync(IDataObject rootElementToCopy, IDataObject parentToPasteIn);
    }
}
