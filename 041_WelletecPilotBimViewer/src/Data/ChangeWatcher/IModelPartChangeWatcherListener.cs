/*
 * Adds a synchronous callback for a changed data object to the unavailability callback.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.ChangeWatcher
{
    public interface IModelPartChangeWatcherListener : IBimObjectChangeWatcherListener
    {
        void OnBimObjectChanged(IDataObject value);
    }
}
