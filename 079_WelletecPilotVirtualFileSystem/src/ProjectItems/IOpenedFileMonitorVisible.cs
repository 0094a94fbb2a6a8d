/*
 * Narrow view of an item that exposes only its full path.
 */
namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public interface IOpenedFileMonitorVisible
    {
        string FullPath { get; }

    }

}
