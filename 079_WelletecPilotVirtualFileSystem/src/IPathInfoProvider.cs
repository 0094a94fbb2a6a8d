/*
 * Resolves a path relative to the drive into its PathInfo.
 */
namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IPathInfoProvider
    {
        PathInfo GetPathInfo(string relativePath);
    }
}
