/*
 * Chooses the virtual file system implementation from a kind value and logs the choice. Fsp yields
 * an Fsp factory, and any other kind falls through to Pfm. Each call creates a new factory.
 */
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Fsp;
using Welletec.Pilot.VirtualFileSystem.Pfm;
using log4net;

namespace Welletec.Pilot.Client
{
    internal static class VirtualFileSystemFactorySelector
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(VirtualFileSystemFactorySelector));

        public static IVirtualFileSystemFactory Create(VirtualFileSystemKind kind)
        {
            Logger.InfoFormat("Selected virtual file system: {0}", kind);

            return kind == VirtualFileSystemKind.Fsp
                ? new FspVirtualFileSystemFactory()
                : new PfmVirtualFileSystemFactory();
        }
    }
}
