/*
 * Describes one browser entry: a name, an optional date and a source data object. Update refreshes
 * the entry from a new data object and reports the outcome as a bool.
 */
using Welletec.Pilot.SDK;
using System;

namespace Welletec.Pilot.BimViewer.Viewer.RealView.Browser
{
    public interface IBrowserItem
    {
        string Name { get; }
        DateTime? Date { get; }
        IDataObject Source { get; }

        bool Update(IDataObject dataObject);
    }
}
