using System.Threading.Tasks;
using Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.ChangeWatcher
{
    /// <summary>
    /// Adds two callbacks to the unavailability callback: an asynchronous change callback that
    /// takes a shouldLoad flag and returns a bool, and one for external model parts a shortcut
    /// cannot update.
    /// </summary>
    public interface ICoordinationModelChangeWatcherListener : IBimObjectChangeWatcherListener
    {
        Task<bool> OnBimObjectChangedAsync(IDataObject value, bool shouldLoad);

        void OnShortcutModelPartCannotBeUpdated(System.Guid externalModelPartId, UpdateCoordinationModelResult updateResult);
    }
}
