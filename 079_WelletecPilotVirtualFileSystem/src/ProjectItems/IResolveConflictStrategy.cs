/*
 * Derives a replacement name from a desired name and a conflict index.
 */
namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public interface IResolveConflictStrategy
    {
        string ResolveName (int conflictIndex, string desiredName, bool isDirectory = false);
    }
}
