using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    public static class ProjectItemExtensions
    {
        /// <summary>
        /// The drive's top folder, where the projects stand.
        /// </summary>
        public static bool IsDiskRoot(this ProjectItem projectItem)
        {
            return projectItem is IFolderItem folder && folder.IsRoot;
        }
    }
}
