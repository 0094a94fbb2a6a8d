/*
 * Tracks a root folder set through SetRootFolder, enumerates its data objects and looks them up by
 * id, and raises DataObjectsUpdated. It is IDisposable.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer
{
    public interface IRepositoryFolderObserver : IDisposable
    {
        void SetRootFolder(IDataObject rootFolder);
        IEnumerable<IDataObject> EnumerateAllDataObjectsInsideFolder();
        bool TryGetDataObjectById(Guid id, out IDataObject dataObject);

        event EventHandler DataObjectsUpdated;
    }
}
