/*
 * Exposes only a read-only FullPath, a property name that IFileItem and IFolderItem also declare.
 */
namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    public interface IOpenedFileMonitorVisible
    {
        string FullPath
        {
            get;
        }
    }
}
