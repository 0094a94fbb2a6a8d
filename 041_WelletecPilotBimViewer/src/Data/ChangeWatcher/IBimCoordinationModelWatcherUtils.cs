/*
 * Declares asynchronous helpers that use a type provider to find a child's external coordination
 * model, resolve shortcuts and gather a model part folder's children recursively.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.ChangeWatcher {
    public interface IBimCoordinationModelWatcherUtils {
        Task<IDataObject> FindExternalCoordinationModel(IDataObject child, IBimCoordinationModelTypeProvider typeProvider);
        /// <summary>
        /// Returns the target object and the updater's result together in one tuple.
        /// </summary>
        Task<(IDataObject target, UpdateCoordinationModelResult res)> GetShortcutTarget(IDataObject shortcutObject, IBimCoordinationModelTypeProvider typeProvider,
            ICoordinationModelUpdater coordinationModelUpdater);
        /// <summary>
        /// Unlike GetShortcutTarget, returns only the target id, synchronously and without a type
        /// provider.
        /// </summary>
        Guid GetShortcutTargetId(IDataObject shortcutObject);

        Task<IDataObject[]> GetModelPartFolderChildrenRecursiveAsync(IDataObject modelPartFolder, IBimCoordinationModelTypeProvider typeProvider);
    }
}
