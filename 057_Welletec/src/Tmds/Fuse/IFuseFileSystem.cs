/*
 * Declares the native-facing pieces of the FUSE binding. These are delegate types for callbacks
 * that take a path pointer, in most cases also a pointer to fuse_file_info, and return an int
 * status, plus structs laid out to match native memory.
 */
using System.Runtime.InteropServices;
using Tmds.Linux;

namespace Tmds.Fuse
{
    internal unsafe delegate int access_delegate(path* path, mode_t mode);

    internal struct fuse_args
    {
        private readonly int argc;
        private readonly unsafe byte** argv;
        private readonly int allocated;
    }

    /// <summary>
    /// Fields map to native memory by position, so their order and widths must not change; altering
    /// one shifts the offsets of every field after it, such as fh and lock_owner.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct fuse_file_info
    {
        public int flags;

        public uint fh_old;

        public int writepage;

        public uint flags2;

        public ulong fh;

        public ulong lock_owner;
    }

    internal unsafe delegate int chmod_Delegate(path* path, mode_t mode, fuse_file_info* fi);

    internal unsafe delegate int chown_delegate(path* path, uint uid, uint gid, fuse_file_info* fi);

    internal unsafe delegate int create_Delegate(path* path, mode_t mode, fuse_file_info* fi);

    internal unsafe delegate int fallocate_delegate(path* path, int mode, ulong off, ulong length, fuse_file_info* fi);

    internal unsafe delegate int flush_delegate(path* path, fuse_file_info* fi);

    internal unsafe delegate int fsync_delegate(path* path, int isDataSync, fuse_file_info* fi);

    internal unsafe delegate int fsyncdir_delegate(path* path, int datasync, fuse_file_info* fi);
}
