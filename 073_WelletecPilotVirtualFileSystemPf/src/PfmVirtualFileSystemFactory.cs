/*
 * Each call returns a new, not yet mounted PfmVirtualFileSystem.
 */
namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    public class PfmVirtualFileSystemFactory : IVirtualFileSystemFactory
    {
        public IVirtualFileSystem CreateVirtualFileSystem()
        {
            return new PfmVirtualFileSystem();
        }
    }
}
