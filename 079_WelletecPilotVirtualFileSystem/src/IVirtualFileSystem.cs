/*
 * A disposable file system that is mounted with a context and later unmounted.
 */
using System;

namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IVirtualFileSystem : IDisposable
    {
        bool IsMounted { get; }
        string MountPoint { get; }

        void Mount(IVirtualFileSystemContext context);

        void Unmount();
    }
}
