// Stand-in for Tmds.Fuse.Fuse (Tmds.Fuse is served by no registry): mounting an IFuseFileSystem
// with libfuse3 and detaching a mount point.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tmds.Linux;

namespace Tmds.Fuse
{
    public static class Fuse
    {
        // Mounts fileSystem on mountPoint (an existing folder) and serves it on a thread of its
        // own until it is unmounted; throws FuseException when libfuse cannot mount it.
        public static IFuseMount Mount(string mountPoint, IFuseFileSystem fileSystem, MountOptions options = null)
        {
            if (mountPoint == null) throw new ArgumentNullException(nameof(mountPoint));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            var mount = new FuseMount(mountPoint, fileSystem, options ?? new MountOptions());
            mount.Start();
            return mount;
        }

        // Detaches whatever is mounted on mountPoint at once (umount2 with MNT_DETACH); the file
        // system ends when its last open file closes. Without the right to unmount, fusermount3 -u -z
        // does it for the user who mounted it.
        public static void LazyUnmount(string mountPoint)
        {
            if (Unmount(mountPoint, LibC.MNT_DETACH, out _, out var error))
            {
                return;
            }
            throw new FuseException($"Cannot unmount {mountPoint}: {error}");
        }

        // errno is umount2's error, or 0 when fusermount3 answered.
        internal static unsafe bool Unmount(string mountPoint, int flags, out int errno, out string error)
        {
            int result;
            var bytes = ToNullTerminated(mountPoint);
            fixed (byte* p = bytes)
            {
                result = LibC.umount2(p, flags);
                errno = LibC.errno;
            }
            if (result == 0)
            {
                error = null;
                return true;
            }
            if (errno != LibC.EPERM)
            {
                error = Marshal.GetPInvokeErrorMessage(errno);
                return false;
            }
            errno = 0;
            return Fusermount(mountPoint, (flags & LibC.MNT_DETACH) != 0, out error);
        }

        private static bool Fusermount(string mountPoint, bool lazy, out string error)
        {
            var startInfo = new ProcessStartInfo("fusermount3") { RedirectStandardError = true, UseShellExecute = false };
            startInfo.ArgumentList.Add(lazy ? "-uz" : "-u");
            startInfo.ArgumentList.Add("--");
            startInfo.ArgumentList.Add(mountPoint);
            try
            {
                using var process = Process.Start(startInfo);
                error = process.StandardError.ReadToEnd().Trim();
                process.WaitForExit();
                return process.ExitCode == 0;
            }
            catch (Exception ex)
            {
                error = $"fusermount3: {ex.Message}";
                return false;
            }
        }

        // The mount's UnmountAsync: unmount (not lazily) until the kernel no longer answers EBUSY,
        // then wait for the mount's loop to end (unmounted).
        internal static async Task<bool> UnmountAsync(string mountPoint, Task unmounted, int timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!unmounted.IsCompleted)
            {
                if (Fuse.Unmount(mountPoint, 0, out var errno, out var error) || errno == LibC.EINVAL)
                {
                    break;
                }
                var busy = errno == LibC.EBUSY || (errno == 0 && error.Contains("busy", StringComparison.OrdinalIgnoreCase));
                if (!busy)
                {
                    throw new FuseException($"Cannot unmount {mountPoint}: {error}");
                }
                var left = timeout < 0 ? 100 : timeout - (int)watch.ElapsedMilliseconds;
                if (left <= 0)
                {
                    return false;
                }
                await Task.Delay(Math.Min(100, left)).ConfigureAwait(false);
            }
            var rest = timeout < 0 ? Timeout.Infinite : Math.Max(0, timeout - (int)watch.ElapsedMilliseconds);
            return await Task.WhenAny(unmounted, Task.Delay(rest)).ConfigureAwait(false) == unmounted;
        }

        internal static byte[] ToNullTerminated(string value)
        {
            var bytes = new byte[Encoding.UTF8.GetByteCount(value) + 1];
            Encoding.UTF8.GetBytes(value, 0, value.Length, bytes, 0);
            return bytes;
        }
    }
}
