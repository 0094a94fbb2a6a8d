// Stand-in for the native side of Tmds.Fuse (Tmds.Fuse is served by no registry), completing the
// part 057 carries (fuse_args, fuse_file_info and the access/chmod/chown/create/fallocate/flush/
// fsync/fsyncdir delegates): the other callback delegates, struct fuse_operations and the libfuse3
// entry points, from /usr/include/fuse3/fuse.h with FUSE_USE_VERSION 31 (Debian's libfuse3-3,
// 3.14; libfuse3-4 on newer releases). The layouts are those of linux-x64 and linux-arm64 (LP64:
// pointers, size_t and off_t 8 bytes); struct stat, statvfs and timespec come from Tmds.LibC,
// which ships one assembly per architecture.
using System;
using System.Runtime.InteropServices;
using Tmds.Linux;

namespace Tmds.Fuse
{
    // A NUL-terminated path (const char *) as libfuse hands it to a callback.
    internal struct path
    {
    }

    internal unsafe delegate int getattr_delegate(path* path, stat* stat, fuse_file_info* fi);

    internal unsafe delegate int readlink_delegate(path* path, byte* buffer, nuint size);

    internal unsafe delegate int mkdir_delegate(path* path, mode_t mode);

    internal unsafe delegate int unlink_delegate(path* path);

    internal unsafe delegate int rmdir_delegate(path* path);

    internal unsafe delegate int symlink_delegate(path* target, path* path);

    internal unsafe delegate int rename_delegate(path* path, path* newPath, uint flags);

    internal unsafe delegate int link_delegate(path* fromPath, path* toPath);

    internal unsafe delegate int truncate_delegate(path* path, long length, fuse_file_info* fi);

    internal unsafe delegate int open_delegate(path* path, fuse_file_info* fi);

    internal unsafe delegate int read_delegate(path* path, byte* buffer, nuint size, long offset, fuse_file_info* fi);

    internal unsafe delegate int write_delegate(path* path, byte* buffer, nuint size, long offset, fuse_file_info* fi);

    internal unsafe delegate int statfs_delegate(path* path, statvfs* statfs);

    internal unsafe delegate int release_delegate(path* path, fuse_file_info* fi);

    internal unsafe delegate int setxattr_delegate(path* path, path* name, byte* value, nuint size, int flags);

    internal unsafe delegate int getxattr_delegate(path* path, path* name, byte* value, nuint size);

    internal unsafe delegate int listxattr_delegate(path* path, byte* list, nuint size);

    internal unsafe delegate int removexattr_delegate(path* path, path* name);

    internal unsafe delegate int opendir_delegate(path* path, fuse_file_info* fi);

    internal unsafe delegate int readdir_delegate(path* path, void* buffer, IntPtr filler, long offset, fuse_file_info* fi, int flags);

    internal unsafe delegate int releasedir_delegate(path* path, fuse_file_info* fi);

    internal unsafe delegate void destroy_delegate(void* privateData);

    internal unsafe delegate int utimens_delegate(path* path, timespec* tv, fuse_file_info* fi);

    // struct fuse_operations: one function pointer a slot, in the header's order; a slot left zero
    // is an operation libfuse answers itself.
    [StructLayout(LayoutKind.Sequential)]
    internal struct fuse_operations
    {
        public IntPtr getattr;
        public IntPtr readlink;
        public IntPtr mknod;
        public IntPtr mkdir;
        public IntPtr unlink;
        public IntPtr rmdir;
        public IntPtr symlink;
        public IntPtr rename;
        public IntPtr link;
        public IntPtr chmod;
        public IntPtr chown;
        public IntPtr truncate;
        public IntPtr open;
        public IntPtr read;
        public IntPtr write;
        public IntPtr statfs;
        public IntPtr flush;
        public IntPtr release;
        public IntPtr fsync;
        public IntPtr setxattr;
        public IntPtr getxattr;
        public IntPtr listxattr;
        public IntPtr removexattr;
        public IntPtr opendir;
        public IntPtr readdir;
        public IntPtr releasedir;
        public IntPtr fsyncdir;
        public IntPtr init;
        public IntPtr destroy;
        public IntPtr access;
        public IntPtr create;
        public IntPtr @lock;
        public IntPtr utimens;
        public IntPtr bmap;
        public IntPtr ioctl;
        public IntPtr poll;
        public IntPtr write_buf;
        public IntPtr read_buf;
        public IntPtr flock;
        public IntPtr fallocate;
        public IntPtr copy_file_range;
        public IntPtr lseek;
    }

    // The libfuse3 entry points, looked up once in the first libfuse3 library that loads.
    internal static unsafe class FuseNative
    {
        private static readonly string[] LibraryNames = { "libfuse3.so.3", "libfuse3.so.4", "libfuse3.so" };
        private static readonly Lazy<IntPtr> Library = new Lazy<IntPtr>(LoadLibrary);

        // fuse_new as FUSE_USE_VERSION 31 names it (fuse_new@FUSE_3.1, alias fuse_new_31).
        public static readonly delegate* unmanaged<fuse_args*, fuse_operations*, nuint, void*, IntPtr> fuse_new =
            (delegate* unmanaged<fuse_args*, fuse_operations*, nuint, void*, IntPtr>)Export("fuse_new", "fuse_new_31");
        public static readonly delegate* unmanaged<IntPtr, byte*, int> fuse_mount =
            (delegate* unmanaged<IntPtr, byte*, int>)Export("fuse_mount");
        public static readonly delegate* unmanaged<IntPtr, int> fuse_loop =
            (delegate* unmanaged<IntPtr, int>)Export("fuse_loop");
        // fuse_loop_mt(f, clone_fd) as FUSE_USE_VERSION 31 names it.
        public static readonly delegate* unmanaged<IntPtr, int, int> fuse_loop_mt_31 =
            (delegate* unmanaged<IntPtr, int, int>)Export("fuse_loop_mt_31");
        public static readonly delegate* unmanaged<IntPtr, void> fuse_unmount =
            (delegate* unmanaged<IntPtr, void>)Export("fuse_unmount");
        public static readonly delegate* unmanaged<IntPtr, void> fuse_destroy =
            (delegate* unmanaged<IntPtr, void>)Export("fuse_destroy");
        public static readonly delegate* unmanaged<IntPtr, byte*, int> fuse_invalidate_path =
            (delegate* unmanaged<IntPtr, byte*, int>)Export("fuse_invalidate_path");
        public static readonly delegate* unmanaged<fuse_args*, byte*, int> fuse_opt_add_arg =
            (delegate* unmanaged<fuse_args*, byte*, int>)Export("fuse_opt_add_arg");
        public static readonly delegate* unmanaged<fuse_args*, void> fuse_opt_free_args =
            (delegate* unmanaged<fuse_args*, void>)Export("fuse_opt_free_args");

        private static IntPtr LoadLibrary()
        {
            foreach (var name in LibraryNames)
            {
                if (NativeLibrary.TryLoad(name, out var handle))
                {
                    return handle;
                }
            }
            throw new FuseException("libfuse3 is not installed (Debian: apt-get install libfuse3-3 fuse3).");
        }

        private static IntPtr Export(params string[] names)
        {
            foreach (var name in names)
            {
                if (NativeLibrary.TryGetExport(Library.Value, name, out var address))
                {
                    return address;
                }
            }
            throw new FuseException($"libfuse3 has no {names[0]}.");
        }
    }
}
