/*
 * Turns a relative path string into a PathInfo.
 */
namespace Welletec.Pilot.ClientCore.PilotStorage
{
    public interface IPathInfoProvider
    {
        PathInfo GetPathInfo(string relativePath);
    }
}
