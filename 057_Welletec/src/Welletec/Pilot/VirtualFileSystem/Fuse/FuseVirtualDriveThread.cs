/*
 * Wraps another IFuseFileSystem so that each of its operations is handed to an IPrioritizedQueue
 * as an action instead of being called directly. Every method follows one pattern: pin the
 * incoming spans, capture their raw pointers and lengths, build a lambda that rebuilds the spans
 * and calls the inner file system, pass it to Call, then copy any ref data back. Spans and ref
 * parameters cannot be captured by a lambda, so pointers and local copies carry them across. The
 * pattern relies on the action having finished when Call returns, because the pins end and the
 * results are read straight after.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;
using Tmds.Fuse;
using Tmds.Linux;

namespace Welletec.Pilot.VirtualFileSystem.Fuse
{
    /// <summary>
    /// Adds no file system logic of its own. It returns the inner result unchanged, or -EIO when
    /// the action leaves result unassigned.
    /// </summary>
    internal class FuseVirtualDriveThread: IFuseFileSystem
    {
        /// <summary>
        /// Wrapped implementation; each interface call, Dispose included, reaches it only from
        /// inside a queued action, except the SupportsMultiThreading read.
        /// </summary>
        private readonly IFuseFileSystem _fileSystem;
        /// <summary>
        /// Receives every action through Call; all methods share this one queue.
        /// </summary>
        private readonly IPrioritizedQueue _queue;

        public FuseVirtualDriveThread(IFuseFileSystem fileSystem, IPrioritizedQueue queue)
        {
            _fileSystem = fileSystem;
            _queue = queue;
        }

        /// <summary>
        /// Read from the inner file system directly, without going through the queue.
        /// </summary>
        public bool SupportsMultiThreading => _fileSystem.SupportsMultiThreading;

        public int GetAttr(ReadOnlySpan<byte> path, ref stat stat, ulong? fh)
        {
            // Default for when the action never assigns result, so a skipped call reports an I/O
            // error instead of success (0).
            var result = -LibC.EIO;
            // A ref parameter cannot be captured by a lambda, so the struct is copied into a local
            // the lambda can capture. The inner call fills this copy, and it is written back after
            // Call.
            var localStat = stat;

            unsafe
            {
                // Pinning stops the span's memory from moving while a raw pointer to it is held.
                // An empty span pins to a null pointer, which the rebuilt span accepts because its
                // length is 0.
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    // A span is a ref struct and cannot be captured by the lambda, so its pointer
                    // and length are captured and turned back into a span inside it. For example,
                    // a 6-byte path at address p becomes new ReadOnlySpan<byte>(p, 6) over the
                    // same bytes, with no copy.
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.GetAttr(new ReadOnlySpan<byte>(pathPointer, pathLength), ref localStat, fh);
                    };
                    // Call must stay inside the fixed block: once the block ends the pointer is no
                    // longer pinned, so the action has to be complete before control leaves here.
                    Call(action);
                }
            }

            // Hands the inner call's changes to the caller; if the action never ran, the caller
            // gets its own stat back unchanged.
            stat = localStat;
            return result;
        }

        /// <summary>
        /// Same pattern as GetAttr with only the path pinned. uid, gid and the nullable handle are
        /// plain values captured directly, and nothing is copied back.
        /// </summary>
        public int Chown(ReadOnlySpan<byte> path, uint uid, uint gid, ulong? fh)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.Chown(new ReadOnlySpan<byte>(pathPointer, pathLength), uid, gid, fh);
                    };
                    Call(action);
                }
            }

            return result;
        }

        /// <summary>
        /// The file info is copied in and out like stat in GetAttr, so anything the inner Open
        /// writes into it reaches the caller only through the copy-back below.
        /// </summary>
        public int Open(ReadOnlySpan<byte> path, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var result = -LibC.EIO;
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.Open(new ReadOnlySpan<byte>(pathPointer, pathLength), ref fiLocal);
                    };
                    Call(action);
                }
            }

            fi = fiLocal;
            return result;
        }

        /// <summary>
        /// Returns nothing, so there is no -EIO default; only the file info is copied back.
        /// </summary>
        public void Release(ReadOnlySpan<byte> path, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        _fileSystem.Release(new ReadOnlySpan<byte>(pathPointer, pathLength), ref fiLocal);
                    };
                    Call(action);
                }
            }

            fi = fiLocal;
        }

        /// <summary>
        /// Nested fixed blocks keep both paths pinned for the whole queued call. Each path keeps
        /// its own pointer and length; flags is captured by value.
        /// </summary>
        public int Rename(ReadOnlySpan<byte> path, ReadOnlySpan<byte> newPath, int flags)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    fixed (byte* pinnedNewPath = &newPath.GetPinnableReference())
                    {
                        var pathPointer = pinnedPath;
                        var pathLength = path.Length;
                        var newPathPointer = pinnedNewPath;
                        var newPathLength = newPath.Length;
                        Action action = () =>
                        {
                            result = _fileSystem.Rename(new ReadOnlySpan<byte>(pathPointer, pathLength), new ReadOnlySpan<byte>(newPathPointer, newPathLength), flags);
                        };
                        Call(action);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The destination buffer is pinned and rebuilt as a writable span over the caller's own
        /// memory. Bytes the inner Read writes therefore land directly in the caller's buffer and
        /// need no copy-back; only the file info is copied. For a 4096-byte buffer the inner call
        /// sees those same 4096 bytes, and its return value passes through unchanged.
        /// </summary>
        public int Read(ReadOnlySpan<byte> path, ulong offset, Span<byte> buffer, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var result = -LibC.EIO;
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    fixed (byte* pinnedBuffer = &buffer.GetPinnableReference())
                    {
                        var pathPointer = pinnedPath;
                        var pathLength = path.Length;
                        var bufferPointer = pinnedBuffer;
                        var bufferLength = buffer.Length;
                        Action action = () =>
                        {
                            result = _fileSystem.Read(new ReadOnlySpan<byte>(pathPointer, pathLength), offset, new Span<byte>(bufferPointer, bufferLength), ref fiLocal);
                        };
                        Call(action);
                    }
                }
            }

            fi = fiLocal;
            return result;
        }

        /// <summary>
        /// Only the path needs pinning. content is captured as it is, with no copy-back, while the
        /// file info is copied in and out.
        /// </summary>
        public int ReadDir(ReadOnlySpan<byte> path, ulong offset, ReadDirFlags flags, DirectoryContent content, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var result = -LibC.EIO;
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.ReadDir(new ReadOnlySpan<byte>(pathPointer, pathLength), offset, flags, content, ref fiLocal);
                    };
                    Call(action);
                }
            }

            fi = fiLocal;
            return result;
        }

        /// <summary>
        /// Pins path and target as Rename does and forwards both unchanged.
        /// </summary>
        public int SymLink(ReadOnlySpan<byte> path, ReadOnlySpan<byte> target)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    fixed (byte* pinnedTarget = &target.GetPinnableReference())
                    {
                        var pathPointer = pinnedPath;
                        var pathLength = path.Length;
                        var targetPointer = pinnedTarget;
                        var targetLength = target.Length;
                        Action action = () =>
                        {
                            result = _fileSystem.SymLink(new ReadOnlySpan<byte>(pathPointer, pathLength), new ReadOnlySpan<byte>(targetPointer, targetLength));
                        };
                        Call(action);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Path-only call: one pin, the -EIO default and no copy-back.
        /// </summary>
        public int RmDir(ReadOnlySpan<byte> path)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.RmDir(new ReadOnlySpan<byte>(pathPointer, pathLength));
                    };
                    Call(action);
                }
            }

            return result;
        }

        /// <summary>
        /// Same path-only shape as RmDir.
        /// </summary>
        public int Unlink(ReadOnlySpan<byte> path)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.Unlink(new ReadOnlySpan<byte>(pathPointer, pathLength));
                    };
                    Call(action);
                }
            }

            return result;
        }

        /// <summary>
        /// mode is a value captured directly; only the path is pinned.
        /// </summary>
        public int MkDir(ReadOnlySpan<byte> path, mode_t mode)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.MkDir(new ReadOnlySpan<byte>(pathPointer, pathLength), mode);
                    };
                    Call(action);
                }
            }

            return result;
        }

        /// <summary>
        /// Forwards mode as MkDir does and copies the file info in and out as Open does.
        /// </summary>
        public int Create(ReadOnlySpan<byte> path, mode_t mode, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var result = -LibC.EIO;
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.Create(new ReadOnlySpan<byte>(pathPointer, pathLength), mode, ref fiLocal);
                    };
                    Call(action);
                }
            }

            fi = fiLocal;
            return result;
        }

        /// <summary>
        /// Like Read, the target buffer is filled in place through its pinned pointer, so no
        /// copy-back is needed.
        /// </summary>
        public int ReadLink(ReadOnlySpan<byte> path, Span<byte> buffer)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    fixed (byte* pinnedBuffer = &buffer.GetPinnableReference())
                    {
                        var pathPointer = pinnedPath;
                        var pathLength = path.Length;
                        var bufferPointer = pinnedBuffer;
                        var bufferLength = buffer.Length;
                        Action action = () =>
                        {
                            result = _fileSystem.ReadLink(new ReadOnlySpan<byte>(pathPointer, pathLength), new Span<byte>(bufferPointer, bufferLength));
                        };
                        Call(action);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// length and the nullable handle are captured by value. No ref data comes back, so only
        /// result is returned.
        /// </summary>
        public int Truncate(ReadOnlySpan<byte> path, ulong length, ulong? fh)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.Truncate(new ReadOnlySpan<byte>(pathPointer, pathLength), length, fh);
                    };
                    Call(action);
                }
            }

            return result;
        }

        /// <summary>
        /// The source buffer is pinned and passed on as a read-only view over the caller's bytes,
        /// so no data is copied either way; only the file info is written back.
        /// </summary>
        public int Write(ReadOnlySpan<byte> path, ulong offset, ReadOnlySpan<byte> buffer, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var result = -LibC.EIO;
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    fixed (byte* pinnedBuffer = &buffer.GetPinnableReference())
                    {
                        var pathPointer = pinnedPath;
                        var pathLength = path.Length;
                        var bufferPointer = pinnedBuffer;
                        var bufferLength = buffer.Length;
                        Action action = () =>
                        {
                            result = _fileSystem.Write(new ReadOnlySpan<byte>(pathPointer, pathLength), offset, new ReadOnlySpan<byte>(bufferPointer, bufferLength), ref fiLocal);
                        };
                        Call(action);
                    }
                }
            }

            fi = fiLocal;
            return result;
        }

        /// <summary>
        /// statvfs is handled like stat in GetAttr: copied to a local, filled by the inner call,
        /// then copied back.
        /// </summary>
        public int StatFS(ReadOnlySpan<byte> path, ref statvfs statfs)
        {
            var result = -LibC.EIO;
            var localStatfs = statfs;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.StatFS(new ReadOnlySpan<byte>(pathPointer, pathLength), ref localStatfs);
                    };
                    Call(action);
                }
            }

            statfs = localStatfs;
            return result;
        }

        /// <summary>
        /// Same shape as Chown: path pinned, mode and nullable handle captured by value.
        /// </summary>
        public int ChMod(ReadOnlySpan<byte> path, mode_t mode, ulong? fh)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.ChMod(new ReadOnlySpan<byte>(pathPointer, pathLength), mode, fh);
                    };
                    Call(action);
                }
            }

            return result;
        }

        /// <summary>
        /// Pins both paths as Rename does.
        /// </summary>
        public int Link(ReadOnlySpan<byte> fromPath, ReadOnlySpan<byte> toPath)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedFromPath = &fromPath.GetPinnableReference())
                {
                    fixed (byte* pinnedToPath = &toPath.GetPinnableReference())
                    {
                        var fromPathPointer = pinnedFromPath;
                        var fromPathLength = fromPath.Length;
                        var toPathPointer = pinnedToPath;
                        var toPathLength = toPath.Length;
                        Action action = () =>
                        {
                            result = _fileSystem.Link(new ReadOnlySpan<byte>(fromPathPointer, fromPathLength), new ReadOnlySpan<byte>(toPathPointer, toPathLength));
                        };
                        Call(action);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Two ref structs means two locals. Both are copied in and both are written back, even if
        /// the inner call leaves them as they were.
        /// </summary>
        public int UpdateTimestamps(ReadOnlySpan<byte> path, ref timespec atime, ref timespec mtime, ulong? fh)
        {
            var result = -LibC.EIO;
            var atimeLocal = atime;
            var mtimeLocal = mtime;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.UpdateTimestamps(new ReadOnlySpan<byte>(pathPointer, pathLength), ref atimeLocal, ref mtimeLocal, fh);
                    };
                    Call(action);
                }
            }

            atime = atimeLocal;
            mtime = mtimeLocal;
            return result;
        }

        /// <summary>
        /// File info copied in and out around the queued call.
        /// </summary>
        public int Flush(ReadOnlySpan<byte> path, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var result = -LibC.EIO;
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.Flush(new ReadOnlySpan<byte>(pathPointer, pathLength), ref fiLocal);
                    };
                    Call(action);
                }
            }

            fi = fiLocal;
            return result;
        }

        /// <summary>
        /// isDataSync is passed through as the int it arrived as; the file info is copied both
        /// ways.
        /// </summary>
        public int FSync(ReadOnlySpan<byte> path, int isDataSync, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var result = -LibC.EIO;
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.FSync(new ReadOnlySpan<byte>(pathPointer, pathLength), isDataSync, ref fiLocal);
                    };
                    Call(action);
                }
            }

            fi = fiLocal;
            return result;
        }

        /// <summary>
        /// Three nested fixed blocks keep path, name and data pinned together for the queued call,
        /// each with its length captured beside its pointer.
        /// </summary>
        public int SetXAttr(ReadOnlySpan<byte> path, ReadOnlySpan<byte> name, ReadOnlySpan<byte> data, int flags)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    fixed (byte* pinnedName = &name.GetPinnableReference())
                    {
                        fixed (byte* pinnedData = &data.GetPinnableReference())
                        {
                            var pathPointer = pinnedPath;
                            var pathLength = path.Length;
                            var namePointer = pinnedName;
                            var nameLength = name.Length;
                            var dataPointer = pinnedData;
                            var dataLength = data.Length;
                            Action action = () =>
                            {
                                result = _fileSystem.SetXAttr(new ReadOnlySpan<byte>(pathPointer, pathLength), new ReadOnlySpan<byte>(namePointer, nameLength), new Span<byte>(dataPointer, dataLength), flags);
                            };
                            Call(action);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The value buffer is written in place as in Read. An empty buffer is rebuilt as an empty
        /// span, which the inner call receives with length 0.
        /// </summary>
        public int GetXAttr(ReadOnlySpan<byte> path, ReadOnlySpan<byte> name, Span<byte> data)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    fixed (byte* pinnedName = &name.GetPinnableReference())
                    {
                        fixed (byte* pinnedData = &data.GetPinnableReference())
                        {
                            var pathPointer = pinnedPath;
                            var pathLength = path.Length;
                            var namePointer = pinnedName;
                            var nameLength = name.Length;
                            var dataPointer = pinnedData;
                            var dataLength = data.Length;
                            Action action = () =>
                            {
                                result = _fileSystem.GetXAttr(new ReadOnlySpan<byte>(pathPointer, pathLength), new ReadOnlySpan<byte>(namePointer, nameLength), new Span<byte>(dataPointer, dataLength));
                            };
                            Call(action);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same in-place buffer handling as GetXAttr, applied to the name list.
        /// </summary>
        public int ListXAttr(ReadOnlySpan<byte> path, Span<byte> list)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    fixed (byte* pinnedList = &list.GetPinnableReference())
                    {
                        var pathPointer = pinnedPath;
                        var pathLength = path.Length;
                        var listPointer = pinnedList;
                        var listLength = list.Length;
                        Action action = () =>
                        {
                            result = _fileSystem.ListXAttr(new ReadOnlySpan<byte>(pathPointer, pathLength), new Span<byte>(listPointer, listLength));
                        };
                        Call(action);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Pins path and name as Rename pins its two paths; nothing is copied back.
        /// </summary>
        public int RemoveXAttr(ReadOnlySpan<byte> path, ReadOnlySpan<byte> name)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    fixed (byte* pinnedName = &name.GetPinnableReference())
                    {
                        var pathPointer = pinnedPath;
                        var pathLength = path.Length;
                        var namePointer = pinnedName;
                        var nameLength = name.Length;
                        Action action = () =>
                        {
                            result = _fileSystem.RemoveXAttr(new ReadOnlySpan<byte>(pathPointer, pathLength), new ReadOnlySpan<byte>(namePointer, nameLength));
                        };
                        Call(action);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// File info copied in and out like Open.
        /// </summary>
        public int OpenDir(ReadOnlySpan<byte> path, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var result = -LibC.EIO;
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.OpenDir(new ReadOnlySpan<byte>(pathPointer, pathLength), ref fiLocal);
                    };
                    Call(action);
                }
            }

            fi = fiLocal;
            return result;
        }

        /// <summary>
        /// Unlike Release, this returns the inner result, with -EIO as the default.
        /// </summary>
        public int ReleaseDir(ReadOnlySpan<byte> path, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var result = -LibC.EIO;
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.ReleaseDir(new ReadOnlySpan<byte>(pathPointer, pathLength), ref fiLocal);
                    };
                    Call(action);
                }
            }

            fi = fiLocal;
            return result;
        }

        /// <summary>
        /// onlyData is captured as a bool; the file info is copied both ways.
        /// </summary>
        public int FSyncDir(ReadOnlySpan<byte> path, bool onlyData, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var result = -LibC.EIO;
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.FSyncDir(new ReadOnlySpan<byte>(pathPointer, pathLength), onlyData, ref fiLocal);
                    };
                    Call(action);
                }
            }

            fi = fiLocal;
            return result;
        }

        /// <summary>
        /// Path-only call with mode captured by value.
        /// </summary>
        public int Access(ReadOnlySpan<byte> path, mode_t mode)
        {
            var result = -LibC.EIO;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.Access(new ReadOnlySpan<byte>(pathPointer, pathLength), mode);
                    };
                    Call(action);
                }
            }

            return result;
        }

        /// <summary>
        /// mode, offset and the signed length are captured by value; the file info is copied in and
        /// out.
        /// </summary>
        public int FAllocate(ReadOnlySpan<byte> path, int mode, ulong offset, long length, ref Tmds.Fuse.FuseFileInfo fi)
        {
            var result = -LibC.EIO;
            var fiLocal = fi;

            unsafe
            {
                fixed (byte* pinnedPath = &path.GetPinnableReference())
                {
                    var pathPointer = pinnedPath;
                    var pathLength = path.Length;
                    Action action = () =>
                    {
                        result = _fileSystem.FAllocate(new ReadOnlySpan<byte>(pathPointer, pathLength), mode, offset, length, ref fiLocal);
                    };
                    Call(action);
                }
            }

            fi = fiLocal;
            return result;
        }

        public void Dispose()
        {
            // Disposal of the inner file system is queued like every other operation rather than
            // called directly.
            Call(_fileSystem.Dispose);
        }

        /// <summary>
        /// The single point where actions reach the queue. Every method goes through here with
        /// priority 3, so no operation is ranked above another by this class.
        /// </summary>
        private void Call(Action action)
        {
            _queue.Invoke(action, 3);
        }
    }
}
