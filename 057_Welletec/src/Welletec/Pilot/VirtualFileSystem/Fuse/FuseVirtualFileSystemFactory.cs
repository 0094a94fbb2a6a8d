/*
 * Picks the FUSE-backed file system on Linux and the no-op one on any other platform, checking the
 * platform each time it is called.
 */
using System.Runtime.InteropServices;

namespace Welletec.Pilot.VirtualFileSystem.Fuse
{
    public class FuseVirtualFileSystemFactory : IVirtualFileSystemFactory
    {
        public IVirtualFileSystem CreateVirtualFileSystem()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? new FuseVirtualFileSystem() : new DummyFuseVirtualFileSystem();
        }
    }
}
