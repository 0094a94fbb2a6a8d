/*
 * Adds logging around a file-system formatter dispatcher without changing what it does.
 * PfmFormatterOpsLogger receives each operation call and forwards it to the wrapped
 * FormatterDispatch. If the call throws, it writes an Error entry to the "VirtualDiskLog" logger
 * and rethrows. For twelve operation kinds, it first wraps the op object in a private nested
 * decorator. The decorator's getters forward to the real op, and its Complete writes one Info line
 * describing the request and its result before passing the completion on. The other seven
 * operations reach the wrapped dispatcher as the original op, so only their exceptions get logged;
 * ResultToString and CreateFileTypeToString turn integer codes into readable text for the Info
 * lines.
 */
using log4net;
using static Pfm;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    /// <summary>
    /// Decorator holding only the inner dispatcher and a logger, so it can stand wherever a
    /// FormatterDispatch is expected; it also implements IVirtualDrive, so it can be passed to code
    /// that takes that interface.
    /// </summary>
    public class PfmFormatterOpsLogger : IVirtualDrive, FormatterDispatch
    {
        /// <summary>
        /// Inner dispatcher that does the real work; every public method below calls it exactly
        /// once. It is assigned only in the constructor and is not checked for null, so a null here
        /// shows up as a NullReferenceException inside the first call's try block, which is then
        /// logged and rethrown.
        /// </summary>
        private readonly FormatterDispatch _instance;

        /// <summary>
        /// Looked up by the name "VirtualDiskLog" through log4net's LogManager; this one ILog is
        /// handed to every nested wrapper, so Error entries from the catch blocks and Info entries
        /// from completions go to whatever appenders are configured for that name.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger("VirtualDiskLog");

        /// <summary>
        /// Only stores the dispatcher; nothing is called on it here, so construction has no side
        /// effects and cannot fail on the inner object.
        /// </summary>
        public PfmFormatterOpsLogger(FormatterDispatch instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// Each wrapping method has this shape: wrap the op in its logging decorator, pass the
        /// wrapper to the inner dispatcher, and log then rethrow anything it throws. Whatever the
        /// inner dispatcher does with the op, including calling Complete, goes through the wrapper.
        /// </summary>
        public void Open(MarshallerOpenOp op)
        {
            try
            {
                // A fresh wrapper is built per call and keeps references to the caller's op and
                // the shared logger, so when the inner dispatcher calls Complete, the Info line is
                // written and the completion then reaches the original op.
                _instance.Open(new MarshallerOpenOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                // The exception message becomes the log message and the exception object is
                // attached, so appenders that render exceptions also record the type and stack
                // trace.
                _logger.Error(ex.Message, ex);
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see exactly what the inner dispatcher threw; logging never swallows or
                // replaces a failure.
                throw;
            }
        }

        /// <summary>
        /// Same pattern as Open, using the Replace decorator so the completion of a replace is
        /// logged.
        /// </summary>
        public void Replace(MarshallerReplaceOp op)
        {
            try
            {
                _instance.Replace(new MarshallerReplaceOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Move and MoveReplace use separate decorators because their ops expose different members
        /// and Complete signatures: a move completes with open attributes and link data, a
        /// move-replace with only a result code.
        /// </summary>
        public void Move(MarshallerMoveOp op)
        {
            try
            {
                _instance.Move(new MarshallerMoveOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        public void MoveReplace(MarshallerMoveReplaceOp op)
        {
            try
            {
                _instance.MoveReplace(new MarshallerMoveReplaceOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Delete goes through its decorator, so the open id and result are logged when the inner
        /// dispatcher completes it.
        /// </summary>
        public void Delete(MarshallerDeleteOp op)
        {
            try
            {
                _instance.Delete(new MarshallerDeleteOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Close is wrapped like the others; its log line is the only one that also records the
        /// open sequence.
        /// </summary>
        public void Close(MarshallerCloseOp op)
        {
            try
            {
                _instance.Close(new MarshallerCloseOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// FlushFile is wrapped so its result is logged; the file times and flags it carries pass
        /// through untouched.
        /// </summary>
        public void FlushFile(MarshallerFlushFileOp op)
        {
            try
            {
                _instance.FlushFile(new MarshallerFlushFileOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// The List decorator does not log Add, so each directory entry the inner dispatcher adds
        /// passes through silently; only the final Complete produces a line.
        /// </summary>
        public void List(MarshallerListOp op)
        {
            try
            {
                _instance.List(new MarshallerListOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// ListEnd is wrapped separately from List, so the end of a listing gets its own log line
        /// keyed by open id.
        /// </summary>
        public void ListEnd(MarshallerListEndOp op)
        {
            try
            {
                _instance.ListEnd(new MarshallerListEndOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Read is wrapped so both the requested and the actually returned byte counts reach the
        /// log.
        /// </summary>
        public void Read(MarshallerReadOp op)
        {
            try
            {
                _instance.Read(new MarshallerReadOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Write is wrapped the same way; its log line reports the buffer size rather than the
        /// count actually written.
        /// </summary>
        public void Write(MarshallerWriteOp op)
        {
            try
            {
                _instance.Write(new MarshallerWriteOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// SetSize is wrapped so the requested new size appears next to the result.
        /// </summary>
        public void SetSize(MarshallerSetSizeOp op)
        {
            try
            {
                _instance.SetSize(new MarshallerSetSizeOpLogger(op, _logger));
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// From here down, the op is passed unwrapped. A successful Capacity, FlushMedia, Control,
        /// MediaInfo, Access, ReadXattr or WriteXattr leaves no Info entry; only an exception
        /// thrown synchronously out of the inner call is recorded.
        /// </summary>
        public void Capacity(MarshallerCapacityOp op)
        {
            try
            {
                // The caller's op goes straight through, so any Complete call on it bypasses this
                // class entirely.
                _instance.Capacity(op);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        public void FlushMedia(MarshallerFlushMediaOp op)
        {
            try
            {
                _instance.FlushMedia(op);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        public void Control(MarshallerControlOp op)
        {
            try
            {
                _instance.Control(op);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Like the methods around it, this only adds the catch, log and rethrow step.
        /// </summary>
        public void MediaInfo(MarshallerMediaInfoOp op)
        {
            try
            {
                _instance.MediaInfo(op);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        public void Access(MarshallerAccessOp op)
        {
            try
            {
                _instance.Access(op);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Extended-attribute reads and writes are not wrapped, so attribute traffic does not
        /// appear in the Info log.
        /// </summary>
        public void ReadXattr(MarshallerReadXattrOp op)
        {
            try
            {
                _instance.ReadXattr(op);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        public void WriteXattr(MarshallerWriteXattrOp op)
        {
            try
            {
                _instance.WriteXattr(op);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Decorator for open requests; every query method returns exactly what the wrapped op
        /// returns, and only Complete adds behaviour.
        /// </summary>
        private class MarshallerOpenOpLogger : MarshallerOpenOp, System.IDisposable
        {
            private readonly MarshallerOpenOp _op;

            private readonly ILog _logger;

            public MarshallerOpenOpLogger(MarshallerOpenOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            /// <summary>
            /// Requires the wrapped op to also implement IDisposable, because the explicit cast
            /// throws InvalidCastException otherwise; disposing the wrapper disposes the wrapped
            /// op. The same holds for the Dispose of each decorator below.
            /// </summary>
            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public string[] NameParts()
            {
                return _op.NameParts();
            }

            public int NamePartCount()
            {
                return _op.NamePartCount();
            }

            public int CreateFileType()
            {
                return _op.CreateFileType();
            }

            public int CreateFileFlags()
            {
                return _op.CreateFileFlags();
            }

            public long WriteTime()
            {
                return _op.WriteTime();
            }

            public long NewCreateOpenId()
            {
                return _op.NewCreateOpenId();
            }

            public int ExistingAccessLevel()
            {
                return _op.ExistingAccessLevel();
            }

            public long NewExistingOpenId()
            {
                return _op.NewExistingOpenId();
            }

            /// <summary>
            /// All arguments are forwarded unchanged and in the same order; the wrapper never
            /// alters a result code or an attribute.
            /// </summary>
            public void Complete(int perr, bool existed, OpenAttribs openAttribs, long parentFileId, string endName, int linkNamePartCount,
                byte[] linkData, int linkDataSize, FormatterSerializeOpen serializeOpen)
            {
                // The interpolated string is built before Info is called, so NameParts and
                // CreateFileType are queried on the wrapped op even when Info logging is disabled.
                // Name parts are joined with backslashes: ["docs","a.txt"] becomes docs\a.txt, and
                // an empty array gives an empty path. A CreateFileType of 1 prints as File.
                _logger.Info($"Open {openAttribs.openId} {string.Join(@"\", NameParts())} CreateMode: {CreateFileTypeToString(CreateFileType())} existed: {existed} Size: {openAttribs.attribs.fileSize} Result: {ResultToString(perr)}");
                // Logging happens first, so the entry is written even if forwarding Complete then
                // throws.
                _op.Complete(perr, existed, openAttribs, parentFileId, endName, linkNamePartCount, linkData, linkDataSize, serializeOpen);
            }
        }

        /// <summary>
        /// Decorator for replace requests; the getters forward directly to the wrapped op.
        /// </summary>
        private class MarshallerReplaceOpLogger : MarshallerReplaceOp, System.IDisposable
        {
            private readonly MarshallerReplaceOp _op;

            private readonly ILog _logger;

            public MarshallerReplaceOpLogger(MarshallerReplaceOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public long TargetOpenId()
            {
                return _op.TargetOpenId();
            }

            public long TargetParentFileId()
            {
                return _op.TargetParentFileId();
            }

            public string TargetEndName()
            {
                return _op.TargetEndName();
            }

            public int CreateFileFlags()
            {
                return _op.CreateFileFlags();
            }

            public long WriteTime()
            {
                return _op.WriteTime();
            }

            public long NewCreateOpenId()
            {
                return _op.NewCreateOpenId();
            }

            public void Complete(int perr, OpenAttribs openAttribs, FormatterSerializeOpen serializeOpen)
            {
                // Only the target open id and the result are recorded; flags, write time and the
                // new open id are available from the op but are not logged.
                _logger.Info($"Replace {TargetOpenId()} Result: {ResultToString(perr)}");
                _op.Complete(perr, openAttribs, serializeOpen);
            }
        }

        /// <summary>
        /// Decorator for move requests; target name parts, source identity and the delete-source
        /// flag all come from the wrapped op.
        /// </summary>
        private class MarshallerMoveOpLogger : MarshallerMoveOp, System.IDisposable
        {
            private readonly MarshallerMoveOp _op;

            private readonly ILog _logger;

            public MarshallerMoveOpLogger(MarshallerMoveOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public long SourceOpenId()
            {
                return _op.SourceOpenId();
            }

            public long SourceParentFileId()
            {
                return _op.SourceParentFileId();
            }

            public string SourceEndName()
            {
                return _op.SourceEndName();
            }

            public string[] TargetNameParts()
            {
                return _op.TargetNameParts();
            }

            public int TargetNamePartCount()
            {
                return _op.TargetNamePartCount();
            }

            public bool DeleteSource()
            {
                return _op.DeleteSource();
            }

            public long WriteTime()
            {
                return _op.WriteTime();
            }

            public int ExistingAccessLevel()
            {
                return _op.ExistingAccessLevel();
            }

            public long NewExistingOpenId()
            {
                return _op.NewExistingOpenId();
            }

            public void Complete(int perr, bool existed, OpenAttribs openAttribs, long parentFileId, string endName, int linkNamePartCount,
                byte[] linkData, int linkDataSize, FormatterSerializeOpen serializeOpen)
            {
                // The target path is rebuilt from TargetNameParts joined with backslashes, while
                // the source is identified only by its open id, e.g. "Move 12 to docs\b.txt
                // Existed: False Result: Success".
                _logger.Info($"Move {SourceOpenId()} to {string.Join(@"\", TargetNameParts())} Existed: {existed} Result: {ResultToString(perr)}");
                _op.Complete(perr, existed, openAttribs, parentFileId, endName, linkNamePartCount, linkData, linkDataSize, serializeOpen);
            }
        }

        /// <summary>
        /// Decorator for move-replace requests, where both ends already have open ids, so no target
        /// name parts are involved.
        /// </summary>
        private class MarshallerMoveReplaceOpLogger : MarshallerMoveReplaceOp, System.IDisposable
        {
            private readonly MarshallerMoveReplaceOp _op;

            private readonly ILog _logger;

            public MarshallerMoveReplaceOpLogger(MarshallerMoveReplaceOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public long SourceOpenId()
            {
                return _op.SourceOpenId();
            }

            public long SourceParentFileId()
            {
                return _op.SourceParentFileId();
            }

            public string SourceEndName()
            {
                return _op.SourceEndName();
            }

            public long TargetOpenId()
            {
                return _op.TargetOpenId();
            }

            public long TargetParentFileId()
            {
                return _op.TargetParentFileId();
            }

            public string TargetEndName()
            {
                return _op.TargetEndName();
            }

            public bool DeleteSource()
            {
                return _op.DeleteSource();
            }

            public long WriteTime()
            {
                return _op.WriteTime();
            }

            public void Complete(int perr)
            {
                // Both sides are identified by open ids; with source 5, target 9 and perr 0, the
                // line reads "MoveReplace 5 to 9 Result: Success".
                _logger.Info($"MoveReplace {SourceOpenId()} to {TargetOpenId()} Result: {ResultToString(perr)}");
                _op.Complete(perr);
            }
        }

        /// <summary>
        /// Decorator for delete requests; parent id, end name and write time pass through unlogged.
        /// </summary>
        private class MarshallerDeleteOpLogger : MarshallerDeleteOp, System.IDisposable
        {
            private readonly MarshallerDeleteOp _op;

            private readonly ILog _logger;

            public MarshallerDeleteOpLogger(MarshallerDeleteOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public long OpenId()
            {
                return _op.OpenId();
            }

            public long ParentFileId()
            {
                return _op.ParentFileId();
            }

            public string EndName()
            {
                return _op.EndName();
            }

            public long WriteTime()
            {
                return _op.WriteTime();
            }

            public void Complete(int perr)
            {
                // The entry names the file only by open id; to tie it to a path, match it with the
                // earlier Open line carrying the same id.
                _logger.Info($"Delete {OpenId()} Result: {ResultToString(perr)}");
                _op.Complete(perr);
            }
        }

        /// <summary>
        /// Decorator for close requests, forwarding the open id and open sequence.
        /// </summary>
        private class MarshallerCloseOpLogger : MarshallerCloseOp, System.IDisposable
        {
            private readonly MarshallerCloseOp _op;

            private readonly ILog _logger;

            public MarshallerCloseOpLogger(MarshallerCloseOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public long OpenId()
            {
                return _op.OpenId();
            }

            public long OpenSequence()
            {
                return _op.OpenSequence();
            }

            public void Complete(int perr)
            {
                // The open sequence is appended after the result, e.g. "Close 7 Result: Success
                // openSequence 3".
                _logger.Info($"Close {OpenId()} Result: {ResultToString(perr)} openSequence {OpenSequence()}");
                _op.Complete(perr);
            }
        }

        /// <summary>
        /// Decorator for file flushes; it forwards the ten attribute getters (flags, colour, four
        /// times, link data and its size) unchanged.
        /// </summary>
        private class MarshallerFlushFileOpLogger : MarshallerFlushFileOp, System.IDisposable
        {
            private readonly MarshallerFlushFileOp _op;

            private readonly ILog _logger;

            public MarshallerFlushFileOpLogger(MarshallerFlushFileOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public long OpenId()
            {
                return _op.OpenId();
            }

            public int FlushFlags()
            {
                return _op.FlushFlags();
            }

            public int FileFlags()
            {
                return _op.FileFlags();
            }

            public int Color()
            {
                return _op.Color();
            }

            public long CreateTime()
            {
                return _op.CreateTime();
            }

            public long AccessTime()
            {
                return _op.AccessTime();
            }

            public long WriteTime()
            {
                return _op.WriteTime();
            }

            public long ChangeTime()
            {
                return _op.ChangeTime();
            }

            public byte[] LinkData()
            {
                return _op.LinkData();
            }

            public int LinkDataSize()
            {
                return _op.LinkDataSize();
            }

            public void Complete(int perr, OpenAttribs openAttribs, FormatterSerializeOpen serializeOpen)
            {
                // Only the open id and the result are logged; the attribute values the flush
                // applies are not.
                _logger.Info($"FlushFile {OpenId()} Result: {ResultToString(perr)}");
                _op.Complete(perr, openAttribs, serializeOpen);
            }
        }

        /// <summary>
        /// Decorator for directory listings; the list id and added entries are forwarded but not
        /// recorded.
        /// </summary>
        private class MarshallerListOpLogger : MarshallerListOp, System.IDisposable
        {
            private readonly MarshallerListOp _op;

            private readonly ILog _logger;

            public MarshallerListOpLogger(MarshallerListOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public long OpenId()
            {
                return _op.OpenId();
            }

            public long ListId()
            {
                return _op.ListId();
            }

            /// <summary>
            /// Returns the inner op's answer unchanged, so the inner dispatcher still sees the real
            /// op's signal about whether more entries are accepted.
            /// </summary>
            public bool Add(Attribs attribs, string endName)
            {
                return _op.Add(attribs, endName);
            }

            public void Complete(int perr, bool noMore)
            {
                // Neither noMore nor ListId appears in the line, so several list batches on one
                // open id produce lines that look the same apart from their result.
                _logger.Info($"List {OpenId()} Result {ResultToString(perr)}");
                _op.Complete(perr, noMore);
            }
        }

        /// <summary>
        /// Decorator for the end of a listing; the list id is forwarded but not logged.
        /// </summary>
        private class MarshallerListEndOpLogger : MarshallerListEndOp, System.IDisposable
        {
            private readonly MarshallerListEndOp _op;

            private readonly ILog _logger;

            public MarshallerListEndOpLogger(MarshallerListEndOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public long OpenId()
            {
                return _op.OpenId();
            }

            public long ListId()
            {
                return _op.ListId();
            }

            public void Complete(int perr)
            {
                _logger.Info($"ListEnd {OpenId()} Result: {ResultToString(perr)}");
                _op.Complete(perr);
            }
        }

        /// <summary>
        /// Decorator for reads; Data and PinnedData hand back whatever buffer the wrapped op
        /// exposes, so the inner dispatcher fills the caller's buffer directly.
        /// </summary>
        private class MarshallerReadOpLogger : MarshallerReadOp, System.IDisposable
        {
            private readonly MarshallerReadOp _op;

            private readonly ILog _logger;

            public MarshallerReadOpLogger(MarshallerReadOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public long OpenId()
            {
                return _op.OpenId();
            }

            public long FileOffset()
            {
                return _op.FileOffset();
            }

            public byte[] Data()
            {
                return _op.Data();
            }

            public System.IntPtr PinnedData()
            {
                return _op.PinnedData();
            }

            public int RequestedSize()
            {
                return _op.RequestedSize();
            }

            public void Complete(int perr, int actualSize)
            {
                // With offset 0, 4096 requested, actualSize 100 and perr 14, the line ends
                // "requested 4096 bytes, read 100 bytes Result End Of Data", which shows short
                // reads at end of file.
                _logger.Info(
                    $"Read {OpenId()} with {FileOffset()} offset, requested {RequestedSize()} bytes, read {actualSize} bytes Result {ResultToString(perr)}");
                _op.Complete(perr, actualSize);
            }
        }

        /// <summary>
        /// Decorator for writes, forwarding the source buffer and its size from the wrapped op.
        /// </summary>
        private class MarshallerWriteOpLogger : MarshallerWriteOp, System.IDisposable
        {
            private readonly MarshallerWriteOp _op;

            private readonly ILog _logger;

            public MarshallerWriteOpLogger(MarshallerWriteOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public long OpenId()
            {
                return _op.OpenId();
            }

            public long FileOffset()
            {
                return _op.FileOffset();
            }

            public byte[] Data()
            {
                return _op.Data();
            }

            public System.IntPtr PinnedData()
            {
                return _op.PinnedData();
            }

            public int RequestedSize()
            {
                return _op.RequestedSize();
            }

            public void Complete(int perr, int actualSize)
            {
                // actualSize is passed on but not logged, so the line shows the requested buffer
                // size even when fewer bytes were written.
                _logger.Info($"Write {OpenId()} with {FileOffset()} offset, buffer size {RequestedSize()} bytes, Result {ResultToString(perr)}");
                _op.Complete(perr, actualSize);
            }
        }

        /// <summary>
        /// Decorator for size changes, forwarding the open id and requested size.
        /// </summary>
        private class MarshallerSetSizeOpLogger : MarshallerSetSizeOp, System.IDisposable
        {
            private readonly MarshallerSetSizeOp _op;

            private readonly ILog _logger;

            public MarshallerSetSizeOpLogger(MarshallerSetSizeOp op, ILog logger)
            {
                _op = op;
                _logger = logger;
            }

            public void Dispose()
            {
                ((System.IDisposable)_op).Dispose();
            }

            public long OpenId()
            {
                return _op.OpenId();
            }

            public long FileSize()
            {
                return _op.FileSize();
            }

            public void Complete(int perr)
            {
                // FileSize is read from the op, so the line shows the requested size, e.g.
                // "SetSize 4 to 0 bytes Result: Success" for a truncation.
                _logger.Info($"SetSize {OpenId()} to {FileSize()} bytes Result: {ResultToString(perr)}");
                _op.Complete(perr);
            }
        }

        /// <summary>
        /// Turns a result code into a label for log lines only; codes 0 to 19 have fixed labels,
        /// and any other value, including a negative one, falls to the default branch.
        /// </summary>
        private static string ResultToString(int resultCode)
        {
            switch (resultCode)
            {
                // 0 is the only code that prints as Success; every other code is some failure or
                // condition.
                case 0:
                    return "Success";
                case 1:
                    return "Disconnect";
                case 2:
                    return "Cancelled";
                case 3:
                    return "Unsupported";
                case 4:
                    return "Invalid";
                case 5:
                    return "Access Denied";
                case 6:
                    return "Out Of Memory";
                case 7:
                    return "Failed";
                case 8:
                    return "Not Found";
                case 9:
                    return "Parent Not Found";
                case 10:
                    return "Exists";
                case 11:
                    return "No Space";
                case 12:
                    return "Bad Name";
                case 13:
                    return "Not Empty";
                case 14:
                    return "End Of Data";
                case 15:
                    return "Not A File";
                case 16:
                    return "Deleted";
                case 17:
                     return "Data Corrupted";
                case 18:
                    return "Timeout";
                case 19:
                    return "Not A Folder";
                default:
                    // The number is kept for unmapped codes so they can still be identified, e.g.
                    // 25 gives "Unknown Error 25" and -1 gives "Unknown Error -1".
                    return "Unknown Error " + resultCode;
            }
        }

        /// <summary>
        /// Maps the create-file type used in the Open log line to a label; only 0, 1 and 2 are
        /// named.
        /// </summary>
        private static string CreateFileTypeToString(int fileType)
        { 
            switch (fileType)
            {
                case 0:
                    return "None";
                case 1:
                    return "File";
                case 2:
                    return "Folder";
                default:
                    // Unlike ResultToString, the number is dropped here, so 3 and 99 both print as
                    // Unknown.
                    return "Unknown";
            }
        }
    }
}
