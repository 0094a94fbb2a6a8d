// Stand-in for Tmds.Fuse.IFuseFileSystem (Tmds.Fuse is served by no registry): the file system a
// mount serves. Each method answers one libfuse3 high-level operation (struct fuse_operations,
// FUSE_USE_VERSION 31) for a path: 0 or a count on success, a negative errno on failure. fh is the
// handle of the open file the kernel named, or null when it named none.
using System;
using Tmds.Linux;

namespace Tmds.Fuse
{
    public interface IFuseFileSystem : IDisposable
    {
        // False: the mount runs one loop thread (fuse_loop); true: fuse_loop_mt.
        bool SupportsMultiThreading { get; }

        int GetAttr(ReadOnlySpan<byte> path, ref stat stat, ulong? fh);
        int Chown(ReadOnlySpan<byte> path, uint uid, uint gid, ulong? fh);
        int ChMod(ReadOnlySpan<byte> path, mode_t mode, ulong? fh);
        int Truncate(ReadOnlySpan<byte> path, ulong length, ulong? fh);
        int UpdateTimestamps(ReadOnlySpan<byte> path, ref timespec atime, ref timespec mtime, ulong? fh);
        int Access(ReadOnlySpan<byte> path, mode_t mode);
        int StatFS(ReadOnlySpan<byte> path, ref statvfs statfs);

        int Open(ReadOnlySpan<byte> path, ref FuseFileInfo fi);
        int Create(ReadOnlySpan<byte> path, mode_t mode, ref FuseFileInfo fi);
        int Read(ReadOnlySpan<byte> path, ulong offset, Span<byte> buffer, ref FuseFileInfo fi);
        int Write(ReadOnlySpan<byte> path, ulong offset, ReadOnlySpan<byte> buffer, ref FuseFileInfo fi);
        int Flush(ReadOnlySpan<byte> path, ref FuseFileInfo fi);
        int FSync(ReadOnlySpan<byte> path, int isDataSync, ref FuseFileInfo fi);
        int FAllocate(ReadOnlySpan<byte> path, int mode, ulong offset, long length, ref FuseFileInfo fi);
        void Release(ReadOnlySpan<byte> path, ref FuseFileInfo fi);

        int OpenDir(ReadOnlySpan<byte> path, ref FuseFileInfo fi);
        int ReadDir(ReadOnlySpan<byte> path, ulong offset, ReadDirFlags flags, DirectoryContent content, ref FuseFileInfo fi);
        int FSyncDir(ReadOnlySpan<byte> path, bool onlyData, ref FuseFileInfo fi);
        int ReleaseDir(ReadOnlySpan<byte> path, ref FuseFileInfo fi);

        int MkDir(ReadOnlySpan<byte> path, mode_t mode);
        int Unlink(ReadOnlySpan<byte> path);
        int RmDir(ReadOnlySpan<byte> path);
        int Rename(ReadOnlySpan<byte> path, ReadOnlySpan<byte> newPath, int flags);
        int Link(ReadOnlySpan<byte> fromPath, ReadOnlySpan<byte> toPath);
        int SymLink(ReadOnlySpan<byte> path, ReadOnlySpan<byte> target);
        // Writes the link's target, NUL-terminated, into buffer and returns 0 (as readlink in libfuse).
        int ReadLink(ReadOnlySpan<byte> path, Span<byte> buffer);

        int SetXAttr(ReadOnlySpan<byte> path, ReadOnlySpan<byte> name, ReadOnlySpan<byte> data, int flags);
        int GetXAttr(ReadOnlySpan<byte> path, ReadOnlySpan<byte> name, Span<byte> data);
        int ListXAttr(ReadOnlySpan<byte> path, Span<byte> list);
        int RemoveXAttr(ReadOnlySpan<byte> path, ReadOnlySpan<byte> name);
    }
}
