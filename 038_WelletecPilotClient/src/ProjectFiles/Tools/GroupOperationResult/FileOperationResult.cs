/*
 * Specializes the generic group-operation result for project items, offering an empty result and
 * one seeded with a single item.
 */
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.GroupOperations
{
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
