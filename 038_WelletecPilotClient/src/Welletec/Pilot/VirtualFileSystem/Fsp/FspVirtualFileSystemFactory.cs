namespace Welletec.Pilot.VirtualFileSystem.Fsp
{
    /// <summary>
    /// The drive mounted through WinFsp (the kind the client's options call "WinFsp").
    /// </summary>
    public class FspVirtualFileSystemFactory : IVirtualFileSystemFactory
    {
        public IVirtualFileSystem CreateVirtualFileSystem()
        {
            return new FspVirtualFileSystem();
        }
    }
}
