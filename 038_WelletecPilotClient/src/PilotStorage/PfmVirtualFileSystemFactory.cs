/*
 * Factory that returns a new, not yet mounted PfmVirtualFileSystem on each call.
 */
using Welletec.Pilot.VirtualFileSystem;

namespace Welletec.Pilot.Client.PilotStorage
{
    class PfmVirtualFileSystemFactory : IVirtualFileSystemFactory
    {
        public IVirtualFileSystem CreateVirtualFileSystem()
        {
            return new PfmVirtualFileSystem();
        }
    }
}
