using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.GroupOperations
{
    /// <summary>
    /// A group operation's result over drive items: the items it could not resolve.
    /// </summary>
    public class FileOperationResult : GroupOperationResult<ProjectItem>
    {
        public FileOperationResult()
        {
        }

        public FileOperationResult(ProjectItem item)
            : base(item)
        {
        }
    }
}
