using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;

namespace Welletec.Pilot.Client.ProjectFiles.Tools.GroupOperationResult
{
    /// <summary>
    /// A group operation result whose items are virtual drive nodes.
    /// </summary>
    public class FileOperationResult : GroupOperationResult<ProjectItem>
    {
        public FileOperationResult()
        {
        }

        public FileOperationResult(ProjectItem item)
            :base(item)
        {
        }
    }
}
