/*
 * Exposes a full path for opened-file monitoring.
 */
namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    public interface IOpenedFileMonitorVisible
    {
        string FullPath { get; }
    }
}
