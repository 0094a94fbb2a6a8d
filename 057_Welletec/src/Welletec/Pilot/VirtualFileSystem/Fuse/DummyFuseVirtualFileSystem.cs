namespace Welletec.Pilot.VirtualFileSystem.Fuse
{
    /// <summary>
    /// Never mounts: Mount, Unmount and Dispose do nothing, and MountPoint is null.
    /// </summary>
    public class DummyFuseVirtualFileSystem : IVirtualFileSystem
    {
        public bool IsMounted => false;

        public string MountPoint => null;

        public void Dispose()
        { }
        public void Mount(IVirtualFileSystemContext context)
        { }

        public void Unmount()
        { }
    }
}
