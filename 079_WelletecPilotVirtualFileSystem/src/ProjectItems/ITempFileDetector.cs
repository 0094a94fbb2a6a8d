/*
 * Decides from a name alone whether a file counts as temporary.
 */
namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public interface ITempFileDetector
    {
        bool IsTempFile(string name);
    }
}
