// Stand-in for Tmds.Fuse.FuseFileSystemBase (Tmds.Fuse is served by no registry): an
// IFuseFileSystem whose methods answer as libfuse3's high-level layer does for an operation the
// file system leaves out (fuse_fs_* in libfuse's fuse.c): open, opendir, release and releasedir
// succeed, statfs reports a 512-byte block and 255-character names, everything else is -ENOSYS.
// A file system overrides the operations it serves.
using System;
using Tmds.Linux;

namespace Tmds.Fuse
{
    public abstract class FuseFileSystemBase : IFuseFileSystem
    {
        public virtual bool SupportsMultiThreading => false;

        /// <summary>
        /// Tmds.Fuse hands GetAttr a FuseFileInfoRef; this stub hands it only the file handle, or
        /// null when libfuse passes no file info, so an override written against the stub takes a
        /// different last parameter than with the library.
        /// </summary>
        public virtual int GetAttr(ReadOnlySpan<byte> path, ref stat stat, ulong? fh) => -LibC.ENOSYS;
        public virtual int Chown(ReadOnlySpan<byte> path, uint uid, uint gid, ulong? fh) => -LibC.ENOSYS;
        public virtual int ChMod(ReadOnlySpan<byte> path, mode_t mode, ulong? fh) => -LibC.ENOSYS;
        public virtual int Truncate(ReadOnlySpan<byte> path, ulong length, ulong? fh) => -LibC.ENOSYS;
        public virtual int UpdateTimestamps(ReadOnlySpan<byte> path, ref timespec atime, ref timespec mtime, ulong? fh) => -LibC.ENOSYS;
        public virtual int Access(ReadOnlySpan<byte> path, mode_t mode) => -LibC.ENOSYS;

        public virtual int StatFS(ReadOnlySpan<byte> path, ref statvfs statfs)
        {
            statfs.f_namemax = 255;
            statfs.f_bsize = 512;
            return 0;
        }

        public virtual int Open(ReadOnlySpan<byte> path, ref FuseFileInfo fi) => 0;
        public virtual int Create(ReadOnlySpan<byte> path, mode_t mode, ref FuseFileInfo fi) => -LibC.ENOSYS;
        public virtual int Read(ReadOnlySpan<byte> path, ulong offset, Span<byte> buffer, ref FuseFileInfo fi) => -LibC.ENOSYS;
        public virtual int Write(ReadOnlySpan<byte> path, ulong offset, ReadOnlySpan<byte> buffer, ref FuseFileInfo fi) => -LibC.ENOSYS;
        public virtual int Flush(ReadOnlySpan<byte> path, ref FuseFileInfo fi) => -LibC.ENOSYS;
        public virtual int FSync(ReadOnlySpan<byte> path, int isDataSync, ref FuseFileInfo fi) => -LibC.ENOSYS;
        public virtual int FAllocate(ReadOnlySpan<byte> path, int mode, ulong offset, long length, ref FuseFileInfo fi) => -LibC.ENOSYS;
        public virtual void Release(ReadOnlySpan<byte> path, ref FuseFileInfo fi) { }

        public virtual int OpenDir(ReadOnlySpan<byte> path, ref FuseFileInfo fi) => 0;
        public virtual int ReadDir(ReadOnlySpan<byte> path, ulong offset, ReadDirFlags flags, DirectoryContent content, ref FuseFileInfo fi) => -LibC.ENOSYS;
        public virtual int FSyncDir(ReadOnlySpan<byte> path, bool onlyData, ref FuseFileInfo fi) => -LibC.ENOSYS;
        public virtual int ReleaseDir(ReadOnlySpan<byte> path, ref FuseFileInfo fi) => 0;

        public virtual int MkDir(ReadOnlySpan<byte> path, mode_t mode) => -LibC.ENOSYS;
        public virtual int Unlink(ReadOnlySpan<byte> path) => -LibC.ENOSYS;
        public virtual int RmDir(ReadOnlySpan<byte> path) => -LibC.ENOSYS;
        public virtual int Rename(ReadOnlySpan<byte> path, ReadOnlySpan<byte> newPath, int flags) => -LibC.ENOSYS;
        public virtual int Link(ReadOnlySpan<byte> fromPath, ReadOnlySpan<byte> toPath) => -LibC.ENOSYS;
        public virtual int SymLink(ReadOnlySpan<byte> path, ReadOnlySpan<byte> target) => -LibC.ENOSYS;
        public virtual int ReadLink(ReadOnlySpan<byte> path, Span<byte> buffer) => -LibC.ENOSYS;

        public virtual int SetXAttr(ReadOnlySpan<byte> path, ReadOnlySpan<byte> name, ReadOnlySpan<byte> data, int flags) => -LibC.ENOSYS;
        public virtual int GetXAttr(ReadOnlySpan<byte> path, ReadOnlySpan<byte> name, Span<byte> data) => -LibC.ENOSYS;
        public virtual int ListXAttr(ReadOnlySpan<byte> path, Span<byte> list) => -LibC.ENOSYS;
        public virtual int RemoveXAttr(ReadOnlySpan<byte> path, ReadOnlySpan<byte> name) => -LibC.ENOSYS;

        public virtual void Dispose()
        {
        }
    }
}
