/*
 * Handle to a mounted file system that can be awaited until unmount, unmounted with a timeout or
 * lazily, asked to invalidate a path, and disposed.
 */
using System.Threading.Tasks;

namespace Tmds.Fuse
{
    public interface IFuseMount : System.IDisposable
    {
        Task WaitForUnmountAsync();
        void LazyUnmount();
        Task<bool> UnmountAsync(int timeout = -1);
        void InvalidatePath(string path);
        string MountPoint { get; }
    }
}
