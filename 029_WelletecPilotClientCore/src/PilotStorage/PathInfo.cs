/*
 * PathInfo carries display and status data for a storage path: state flags for the path and its
 * children, the kind of entry, its icon, lock details and object state. The PathInfoExt folder
 * checks return true only when every path is a directory and at least one path has the flag, so an
 * empty selection gives false.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.PilotStorage
{
    public class PathInfo
    {
        public PathInfo()
        {
            // LockInfo is created here and has a private setter, so it is never null and callers
            // update its fields instead of replacing it.
            LockInfo = new PathLockInfo();
        }

        public string Path { get; set; }
        public PilotStorageIcon Icon { get; set; }

        public ProjectFileState State { get; set; }

        public ProjectFileState ChildrenState { get; set; }

        public bool HasHistory { get; set; }

        public bool HasSubscribers { get; set; }

        public bool IsDirectory { get; set; }

        public bool IsProject { get; set; }
        
        public bool IsMountable { get; set; }

        public bool IsEcm { get; set; }
        
        public bool IsSecret { get; set; }

        public PathLockInfo LockInfo { get; private set; }
        
        public bool IsReadOnly { get; set; }

        public ObjectState ObjectState { get; set; }
    }

    public class PathLockInfo
    {
        public LockState State { get; set; }
        public bool IsLockedMyself { get; set; }
        public string PersonActualName { get; set; }
    }

    public static class PathInfoExt
    {
        public static bool IsConflictedFolders(this IEnumerable<PathInfo> paths)
        {
            var pathList = paths.ToList();
            if (pathList.All(p => p.IsDirectory))
                return pathList.Any(x => x.State.HasFlag(ProjectFileState.Conflicted));
            return false;
        }

        public static bool IsConflicted(this IEnumerable<PathInfo> paths)
        {
            var pathList = paths.ToList();
            // Unlike the folder checks, files count here too: a file together with a conflicted
            // folder gives true here but false from IsConflictedFolders.
            return pathList.Any(x => x.State.HasFlag(ProjectFileState.Conflicted));
        }

        public static bool IsAbortedFolders(this IEnumerable<PathInfo> paths)
        {
            var pathList = paths.ToList();
            if (pathList.All(p => p.IsDirectory))
                return pathList.Any(x => x.State.HasFlag(ProjectFileState.Aborted));
            return false;
        }
    }
}
