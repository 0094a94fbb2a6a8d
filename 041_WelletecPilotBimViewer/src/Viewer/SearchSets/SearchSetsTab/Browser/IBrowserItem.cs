/*
 * Item in the search sets browser, backed by a data object, with a settable name and an optional
 * date; Update takes a data object and returns a bool.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab.Browser
{
    public interface IBrowserItem
    {
        string Name { get; set; }
        DateTime? Date { get; }
        IDataObject Source { get; }
        bool Update(IDataObject dataObject);
    }
}
