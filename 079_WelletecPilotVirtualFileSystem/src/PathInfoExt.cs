using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.VirtualFileSystem
{
    public static class PathInfoExt
    {
        /// <summary>
        /// Checks state "conflicted" if all paths set is directories
        /// </summary>
        public static bool IsConflictedFolders(this IEnumerable<PathInfo> paths)
        {
            // Materialised once so the enumeration runs only once across All and Any.
            var list = paths.ToList();
            // An empty set passes All, but Any then returns false, so an empty input gives false.
            if (list.All(p => p.IsDirectory))
                return list.Any(x => x.State.HasFlag(ProjectFileState.Conflicted));
            return false;
        }

        public static bool IsConflicted(this IEnumerable<PathInfo> paths)
        {
            // Not limited to directories, so files and folders count alike.
            return paths.ToList().Any(x => x.State.HasFlag(ProjectFileState.Conflicted));
        }

        /// <summary>
        /// Checks state "aborted" if all paths set is directories
        /// </summary>
        public static bool IsAbortedFolders(this IEnumerable<PathInfo> paths)
        {
            var list = paths.ToList();
            // Same rule as IsConflictedFolders: a single non-directory path makes the result
            // false, whatever the flags are.
            if (list.All(p => p.IsDirectory))
                return list.Any(x => x.State.HasFlag(ProjectFileState.Aborted));
            return false;
        }
    }
}
