/*
 * Declares where a model part keeps its cache: snapshot paths by timestamp or Guid, merge-file and
 * single-file paths, and clearing.
 */
using System;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource {

    public interface IModelPartDirectory {
        string GetSnapshotCachePath(DateTime snapshot);
        string GetSnapshotCacheDirectory(Guid snapshot);
        string GetSnapshotCachePath(Guid snapshot);

        string GetFileToMergePath(Welletec.Pilot.SDK.IFile file);
        string GetSingleFileCachePath();
        void Clear();
    }
}
