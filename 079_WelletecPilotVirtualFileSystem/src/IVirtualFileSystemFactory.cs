/*
 * Creates an IVirtualFileSystem instance for callers to mount.
 */
namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IVirtualFileSystemFactory
    {
        IVirtualFileSystem CreateVirtualFileSystem();
    }
}
