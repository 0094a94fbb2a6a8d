// Stand-in for Tmds.Fuse's mount (Tmds.Fuse is served by no registry): one libfuse3 file system
// (fuse_new, fuse_mount) served by fuse_loop, or fuse_loop_mt when the file system supports
// threads, on a thread of its own; when the kernel drops the mount the loop ends and the thread
// calls fuse_unmount and fuse_destroy (whose destroy operation disposes the file system). Each
// fuse_operations callback calls the IFuseFileSystem method of its operation and returns its
// answer; an exception becomes -EIO.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Tmds.Linux;

namespace Tmds.Fuse
{
    /// <summary>
    /// Mounts one file system: Start builds the callback table and argument list, calls fuse_new
    /// and fuse_mount, and on either failure frees what it made and throws before any thread
    /// exists. Run serves the loop on a background thread, then takes _fuse and zeroes it under
    /// _gate, so a concurrent InvalidatePath either works on a live handle or returns, before
    /// unmounting, destroying and freeing. _unmounted, shared by the waiting and unmount methods,
    /// faults on a negative loop result and completes otherwise. Callbacks given a FuseFileInfo
    /// copy it back, so a handle set in Open, Create or OpenDir reaches later calls.
    /// </summary>
    internal sealed unsafe class FuseMount : IFuseMount
    {
        private static readonly byte[] ProgramName = Fuse.ToNullTerminated("Tmds.Fuse");

        private readonly IFuseFileSystem _fileSystem;
        private readonly MountOptions _options;
        private readonly object _gate = new object();
        private readonly TaskCompletionSource _unmounted = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // The callback delegates stay referenced here for as long as libfuse may call them.
        private readonly List<Delegate> _callbacks = new List<Delegate>();
        private fuse_args* _args;
        private IntPtr _fuse;

        public FuseMount(string mountPoint, IFuseFileSystem fileSystem, MountOptions options)
        {
            MountPoint = mountPoint;
            _fileSystem = fileSystem;
            _options = options;
        }

        public string MountPoint { get; }

        public void Start()
        {
            try
            {
                var operations = CreateOperations();
                _args = (fuse_args*)NativeMemory.AllocZeroed((nuint)sizeof(fuse_args));
                fixed (byte* programName = ProgramName)
                {
                    FuseNative.fuse_opt_add_arg(_args, programName);
                }
                _fuse = FuseNative.fuse_new(_args, &operations, (nuint)sizeof(fuse_operations), null);
                if (_fuse == IntPtr.Zero)
                {
                    FreeArgs();
                    throw new FuseException("libfuse could not set up the file system (fuse_new).");
                }
                int result;
                int errno;
                fixed (byte* mountPoint = Fuse.ToNullTerminated(MountPoint))
                {
                    result = FuseNative.fuse_mount(_fuse, mountPoint);
                    errno = LibC.errno;
                }
                if (result != 0)
                {
                    FuseNative.fuse_destroy(_fuse);
                    _fuse = IntPtr.Zero;
                    FreeArgs();
                    // libfuse writes its reason to standard error; errno is set only by some failures.
                    throw new FuseException($"Cannot mount {MountPoint}: {(errno != 0 ? Marshal.GetPInvokeErrorMessage(errno) : "see libfuse's message on standard error")}");
                }
            }
            catch (TypeInitializationException ex) when (ex.InnerException is FuseException inner)
            {
                throw new FuseException(inner.Message, ex);
            }
            var thread = new Thread(Run) { IsBackground = true, Name = "FUSE " + MountPoint };
            thread.Start();
        }

        public Task WaitForUnmountAsync() => _unmounted.Task;

        public void LazyUnmount()
        {
            // EINVAL: nothing is mounted there any more (the kernel already dropped the mount).
            if (!_unmounted.Task.IsCompleted
                && !Fuse.Unmount(MountPoint, LibC.MNT_DETACH, out var errno, out var error)
                && errno != LibC.EINVAL && !_unmounted.Task.IsCompleted)
            {
                throw new FuseException($"Cannot unmount {MountPoint}: {error}");
            }
        }

        // Unmounts once no file is open (the kernel refuses with EBUSY before), trying again until
        // timeout milliseconds (-1: no limit) have passed; false when the mount is still busy then.
        public Task<bool> UnmountAsync(int timeout = -1) => Fuse.UnmountAsync(MountPoint, _unmounted.Task, timeout);

        // Drops what the kernel caches for path (its attributes and, for a file, its data), so the
        // next access asks the file system again. A path the kernel does not know is left alone.
        public void InvalidatePath(string path)
        {
            int result;
            lock (_gate)
            {
                if (_fuse == IntPtr.Zero)
                {
                    return;
                }
                fixed (byte* p = Fuse.ToNullTerminated(path))
                {
                    result = FuseNative.fuse_invalidate_path(_fuse, p);
                }
            }
            if (result != 0 && result != -LibC.ENOENT)
            {
                throw new FuseException($"Cannot invalidate {path}: {Marshal.GetPInvokeErrorMessage(-result)}");
            }
        }

        public void Dispose()
        {
            LazyUnmount();
        }

        private void Run()
        {
            var result = 0;
            try
            {
                var singleThread = _options.SingleThread || !_fileSystem.SupportsMultiThreading;
                result = singleThread ? FuseNative.fuse_loop(_fuse) : FuseNative.fuse_loop_mt_31(_fuse, 0);
            }
            finally
            {
                IntPtr fuse;
                lock (_gate)
                {
                    fuse = _fuse;
                    _fuse = IntPtr.Zero;
                }
                // After the kernel dropped the mount, fuse_unmount only closes /dev/fuse.
                FuseNative.fuse_unmount(fuse);
                FuseNative.fuse_destroy(fuse);
                FreeArgs();
                if (result < 0)
                {
                    _unmounted.TrySetException(new FuseException($"The file system on {MountPoint} stopped: {Marshal.GetPInvokeErrorMessage(-result)}"));
                }
                else
                {
                    _unmounted.TrySetResult();
                }
            }
        }

        private void FreeArgs()
        {
            if (_args != null)
            {
                FuseNative.fuse_opt_free_args(_args);
                NativeMemory.Free(_args);
                _args = null;
            }
        }

        private fuse_operations CreateOperations()
        {
            return new fuse_operations
            {
                getattr = Pointer(new getattr_delegate(GetAttr)),
                readlink = Pointer(new readlink_delegate(ReadLink)),
                mkdir = Pointer(new mkdir_delegate(MkDir)),
                unlink = Pointer(new unlink_delegate(Unlink)),
                rmdir = Pointer(new rmdir_delegate(RmDir)),
                symlink = Pointer(new symlink_delegate(SymLink)),
                rename = Pointer(new rename_delegate(Rename)),
                link = Pointer(new link_delegate(Link)),
                chmod = Pointer(new chmod_Delegate(ChMod)),
                chown = Pointer(new chown_delegate(Chown)),
                truncate = Pointer(new truncate_delegate(Truncate)),
                open = Pointer(new open_delegate(Open)),
                read = Pointer(new read_delegate(Read)),
                write = Pointer(new write_delegate(Write)),
                statfs = Pointer(new statfs_delegate(StatFS)),
                flush = Pointer(new flush_delegate(Flush)),
                release = Pointer(new release_delegate(Release)),
                fsync = Pointer(new fsync_delegate(FSync)),
                setxattr = Pointer(new setxattr_delegate(SetXAttr)),
                getxattr = Pointer(new getxattr_delegate(GetXAttr)),
                listxattr = Pointer(new listxattr_delegate(ListXAttr)),
                removexattr = Pointer(new removexattr_delegate(RemoveXAttr)),
                opendir = Pointer(new opendir_delegate(OpenDir)),
                readdir = Pointer(new readdir_delegate(ReadDir)),
                releasedir = Pointer(new releasedir_delegate(ReleaseDir)),
                fsyncdir = Pointer(new fsyncdir_delegate(FSyncDir)),
                destroy = Pointer(new destroy_delegate(Destroy)),
                access = Pointer(new access_delegate(Access)),
                create = Pointer(new create_Delegate(Create)),
                utimens = Pointer(new utimens_delegate(UpdateTimestamps)),
                fallocate = Pointer(new fallocate_delegate(FAllocate)),
            };
        }

        private IntPtr Pointer(Delegate callback)
        {
            _callbacks.Add(callback);
            return Marshal.GetFunctionPointerForDelegate(callback);
        }

        private static ReadOnlySpan<byte> Span(path* path) => MemoryMarshal.CreateReadOnlySpanFromNullTerminated((byte*)path);

        private static ulong? Handle(fuse_file_info* fi) => fi == null ? null : fi->fh;

        private static FuseFileInfo Info(fuse_file_info* fi) => fi == null ? default : new FuseFileInfo(fi);

        private static void CopyBack(in FuseFileInfo info, fuse_file_info* fi)
        {
            if (fi != null)
            {
                info.CopyTo(fi);
            }
        }

        private static int Failed(string operation, path* path, Exception ex)
        {
            Console.Error.WriteLine($"Tmds.Fuse: {operation} {(path == null ? string.Empty : Marshal.PtrToStringUTF8((IntPtr)path))} failed: {ex}");
            return -LibC.EIO;
        }

        private int GetAttr(path* path, stat* stat, fuse_file_info* fi)
        {
            try { return _fileSystem.GetAttr(Span(path), ref *stat, Handle(fi)); }
            catch (Exception ex) { return Failed(nameof(GetAttr), path, ex); }
        }

        private int ReadLink(path* path, byte* buffer, nuint size)
        {
            try { return _fileSystem.ReadLink(Span(path), new Span<byte>(buffer, checked((int)size))); }
            catch (Exception ex) { return Failed(nameof(ReadLink), path, ex); }
        }

        private int MkDir(path* path, mode_t mode)
        {
            try { return _fileSystem.MkDir(Span(path), mode); }
            catch (Exception ex) { return Failed(nameof(MkDir), path, ex); }
        }

        private int Unlink(path* path)
        {
            try { return _fileSystem.Unlink(Span(path)); }
            catch (Exception ex) { return Failed(nameof(Unlink), path, ex); }
        }

        private int RmDir(path* path)
        {
            try { return _fileSystem.RmDir(Span(path)); }
            catch (Exception ex) { return Failed(nameof(RmDir), path, ex); }
        }

        // symlink(target, linkpath): libfuse hands the link's content first, its path second.
        private int SymLink(path* target, path* path)
        {
            try { return _fileSystem.SymLink(Span(path), Span(target)); }
            catch (Exception ex) { return Failed(nameof(SymLink), path, ex); }
        }

        private int Rename(path* path, path* newPath, uint flags)
        {
            try { return _fileSystem.Rename(Span(path), Span(newPath), (int)flags); }
            catch (Exception ex) { return Failed(nameof(Rename), path, ex); }
        }

        private int Link(path* fromPath, path* toPath)
        {
            try { return _fileSystem.Link(Span(fromPath), Span(toPath)); }
            catch (Exception ex) { return Failed(nameof(Link), fromPath, ex); }
        }

        private int ChMod(path* path, mode_t mode, fuse_file_info* fi)
        {
            try { return _fileSystem.ChMod(Span(path), mode, Handle(fi)); }
            catch (Exception ex) { return Failed(nameof(ChMod), path, ex); }
        }

        private int Chown(path* path, uint uid, uint gid, fuse_file_info* fi)
        {
            try { return _fileSystem.Chown(Span(path), uid, gid, Handle(fi)); }
            catch (Exception ex) { return Failed(nameof(Chown), path, ex); }
        }

        private int Truncate(path* path, long length, fuse_file_info* fi)
        {
            try { return _fileSystem.Truncate(Span(path), (ulong)length, Handle(fi)); }
            catch (Exception ex) { return Failed(nameof(Truncate), path, ex); }
        }

        private int Open(path* path, fuse_file_info* fi)
        {
            try
            {
                var info = Info(fi);
                var result = _fileSystem.Open(Span(path), ref info);
                CopyBack(info, fi);
                return result;
            }
            catch (Exception ex) { return Failed(nameof(Open), path, ex); }
        }

        private int Read(path* path, byte* buffer, nuint size, long offset, fuse_file_info* fi)
        {
            try
            {
                var info = Info(fi);
                var result = _fileSystem.Read(Span(path), (ulong)offset, new Span<byte>(buffer, checked((int)size)), ref info);
                CopyBack(info, fi);
                return result;
            }
            catch (Exception ex) { return Failed(nameof(Read), path, ex); }
        }

        private int Write(path* path, byte* buffer, nuint size, long offset, fuse_file_info* fi)
        {
            try
            {
                var info = Info(fi);
                var result = _fileSystem.Write(Span(path), (ulong)offset, new ReadOnlySpan<byte>(buffer, checked((int)size)), ref info);
                CopyBack(info, fi);
                return result;
            }
            catch (Exception ex) { return Failed(nameof(Write), path, ex); }
        }

        private int StatFS(path* path, statvfs* statfs)
        {
            try { return _fileSystem.StatFS(Span(path), ref *statfs); }
            catch (Exception ex) { return Failed(nameof(StatFS), path, ex); }
        }

        private int Flush(path* path, fuse_file_info* fi)
        {
            try
            {
                var info = Info(fi);
                var result = _fileSystem.Flush(Span(path), ref info);
                CopyBack(info, fi);
                return result;
            }
            catch (Exception ex) { return Failed(nameof(Flush), path, ex); }
        }

        // path is null when the file was unlinked while open (libfuse's hard_remove/nullpath).
        private int Release(path* path, fuse_file_info* fi)
        {
            try
            {
                var info = Info(fi);
                _fileSystem.Release(path == null ? default : Span(path), ref info);
                CopyBack(info, fi);
                return 0;
            }
            catch (Exception ex) { return Failed(nameof(Release), path, ex); }
        }

        private int FSync(path* path, int isDataSync, fuse_file_info* fi)
        {
            try
            {
                var info = Info(fi);
                var result = _fileSystem.FSync(Span(path), isDataSync, ref info);
                CopyBack(info, fi);
                return result;
            }
            catch (Exception ex) { return Failed(nameof(FSync), path, ex); }
        }

        private int SetXAttr(path* path, path* name, byte* value, nuint size, int flags)
        {
            try { return _fileSystem.SetXAttr(Span(path), Span(name), new ReadOnlySpan<byte>(value, checked((int)size)), flags); }
            catch (Exception ex) { return Failed(nameof(SetXAttr), path, ex); }
        }

        private int GetXAttr(path* path, path* name, byte* value, nuint size)
        {
            try { return _fileSystem.GetXAttr(Span(path), Span(name), new Span<byte>(value, checked((int)size))); }
            catch (Exception ex) { return Failed(nameof(GetXAttr), path, ex); }
        }

        private int ListXAttr(path* path, byte* list, nuint size)
        {
            try { return _fileSystem.ListXAttr(Span(path), new Span<byte>(list, checked((int)size))); }
            catch (Exception ex) { return Failed(nameof(ListXAttr), path, ex); }
        }

        private int RemoveXAttr(path* path, path* name)
        {
            try { return _fileSystem.RemoveXAttr(Span(path), Span(name)); }
            catch (Exception ex) { return Failed(nameof(RemoveXAttr), path, ex); }
        }

        private int OpenDir(path* path, fuse_file_info* fi)
        {
            try
            {
                var info = Info(fi);
                var result = _fileSystem.OpenDir(Span(path), ref info);
                CopyBack(info, fi);
                return result;
            }
            catch (Exception ex) { return Failed(nameof(OpenDir), path, ex); }
        }

        private int ReadDir(path* path, void* buffer, IntPtr filler, long offset, fuse_file_info* fi, int flags)
        {
            try
            {
                var info = Info(fi);
                var result = _fileSystem.ReadDir(Span(path), (ulong)offset, (ReadDirFlags)flags, new DirectoryContent(buffer, filler), ref info);
                CopyBack(info, fi);
                return result;
            }
            catch (Exception ex) { return Failed(nameof(ReadDir), path, ex); }
        }

        private int ReleaseDir(path* path, fuse_file_info* fi)
        {
            try
            {
                var info = Info(fi);
                var result = _fileSystem.ReleaseDir(path == null ? default : Span(path), ref info);
                CopyBack(info, fi);
                return result;
            }
            catch (Exception ex) { return Failed(nameof(ReleaseDir), path, ex); }
        }

        private int FSyncDir(path* path, int datasync, fuse_file_info* fi)
        {
            try
            {
                var info = Info(fi);
                var result = _fileSystem.FSyncDir(Span(path), datasync != 0, ref info);
                CopyBack(info, fi);
                return result;
            }
            catch (Exception ex) { return Failed(nameof(FSyncDir), path, ex); }
        }

        // The end of the session (fuse_destroy after the mount is gone): the file system is disposed.
        private void Destroy(void* privateData)
        {
            try { _fileSystem.Dispose(); }
            catch (Exception ex) { Failed("Dispose", null, ex); }
        }

        private int Access(path* path, mode_t mode)
        {
            try { return _fileSystem.Access(Span(path), mode); }
            catch (Exception ex) { return Failed(nameof(Access), path, ex); }
        }

        private int Create(path* path, mode_t mode, fuse_file_info* fi)
        {
            try
            {
                var info = Info(fi);
                var result = _fileSystem.Create(Span(path), mode, ref info);
                CopyBack(info, fi);
                return result;
            }
            catch (Exception ex) { return Failed(nameof(Create), path, ex); }
        }

        // tv[0] is the access time, tv[1] the modification time (or UTIME_NOW / UTIME_OMIT).
        private int UpdateTimestamps(path* path, timespec* tv, fuse_file_info* fi)
        {
            try { return _fileSystem.UpdateTimestamps(Span(path), ref tv[0], ref tv[1], Handle(fi)); }
            catch (Exception ex) { return Failed(nameof(UpdateTimestamps), path, ex); }
        }

        private int FAllocate(path* path, int mode, ulong offset, ulong length, fuse_file_info* fi)
        {
            try
            {
                var info = Info(fi);
                var result = _fileSystem.FAllocate(Span(path), mode, offset, (long)length, ref info);
                CopyBack(info, fi);
                return result;
            }
            catch (Exception ex) { return Failed(nameof(FAllocate), path, ex); }
        }
    }
}
