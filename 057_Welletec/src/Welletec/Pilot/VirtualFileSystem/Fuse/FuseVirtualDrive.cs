/*
 * Serves project items as a FUSE filesystem, answering each kernel callback with 0, a byte count,
 * or a negative errno. Each callback resolves a raw byte path, or an open handle, to a ProjectItem
 * through the controller and checks the required access level with ValidateAccess. It then hands
 * content work to the item's stream, and structural changes to the controller, the delete queue
 * and the temp-file detector. Open and Create take an id from the opened-files monitor and store
 * it in fi.fh, so later Read, Write, FSync and attribute calls look the item up by handle first
 * and fall back to the path. Release removes that registration and notifies the open/close
 * controllers. SupportsMultiThreading returns false, and the _openedItems dictionary has no
 * locking of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.VirtualFileSystem.Fuse.Utils;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Tmds.Fuse;
using Tmds.Linux;

namespace Welletec.Pilot.VirtualFileSystem.Fuse;

internal class FuseVirtualDrive : FuseFileSystemBase
{
    /// <summary>
    /// Compared against raw path bytes, so paths are split into segments before any UTF-8 decoding.
    /// </summary>
    private const byte PATH_SEPARATOR = 0x2f; // '/'
    /// <summary>
    /// Every entry reports the running process's uid and gid as its owner, read once when the type
    /// loads.
    /// </summary>
    private static readonly uid_t _uid = LibC.getuid();
    private static readonly gid_t _gid = LibC.getgid();
    private readonly IProjectItemsController _controller;
    private readonly IOpenedFilesMonitorController _openedFilesMonitor;
    private readonly IDeleteQueue _deleteQueue;
    private readonly ITempFileDetector _tempFileDetector;
    private readonly IEnumerable<IOpenCloseController> _openCloseControllers;
    private readonly IFileTypesStorage _fileTypesStorage;

    public override bool SupportsMultiThreading => false;
    /// <summary>
    /// Maps handle ids to items, for handles registered by Open only; Create registers with the
    /// monitor but not here.
    /// </summary>
    private readonly Dictionary<long, ProjectItem> _openedItems = new();

    public FuseVirtualDrive(IProjectItemsController controller, 
        IOpenedFilesMonitorController openedFilesMonitor, 
        IDeleteQueue deleteQueue, 
        ITempFileDetector tempFileDetector,
        IEnumerable<IOpenCloseController> openCloseControllers,
        IFileTypesStorage fileTypesStorage)
    {
        _controller = controller;
        _openedFilesMonitor = openedFilesMonitor;
        _deleteQueue = deleteQueue;
        _tempFileDetector = tempFileDetector;
        _openCloseControllers = openCloseControllers;
        _fileTypesStorage = fileTypesStorage;
    }

    /// <summary>
    /// Handle lookup comes first, so an open file still resolves through fi.fh; the mode bits come
    /// from GetStMode and so reflect the caller's access rights.
    /// </summary>
    public override int GetAttr(ReadOnlySpan<byte> path, ref stat stat, ulong? fh)
    {
        var item = FindItem(path, fh);
        if (item is null)
        {
            return -LibC.ENOENT;
        }

        stat.st_mode = GetStMode(item);
        stat.st_uid = _uid;
        stat.st_gid = _gid;
        // Item times are converted to local time before becoming timespecs; UpdateTimestamps
        // converts incoming values back to UTC.
        stat.st_atim = item.LastAccessTime.ToLocalTime().ToTimespec();
        stat.st_mtim = item.LastWriteTime.ToLocalTime().ToTimespec();
        stat.st_ctim = stat.st_mtim;

        if (item is IFolderItem folder)
        {
            // Link count is two plus the number of children, e.g. a folder with 3 children reports
            // 5.
            stat.st_nlink = (nlink_t)(ulong)(2 + folder.Children.Count());
            return 0;
        }

        if (item is IFileItem file)
        {
            stat.st_size = (off_t) file.Size;
            stat.st_nlink = 1;

            return 0;
        }

        // An item that is neither a folder nor a file is reported as missing.
        return -LibC.ENOENT;
    }
    
    public override int ReadDir(ReadOnlySpan<byte> path, ulong offset, ReadDirFlags flags, DirectoryContent content, ref FuseFileInfo fi)
    {
        var item = FindItem(path);
        if (item is null)
        {
            return -LibC.ENOENT;
        }

        // A path that resolves to a file also gets ENOENT here, not ENOTDIR.
        if (item is IFolderItem folder)
        {
            // OnListed runs before any entry is added; the child names follow "." and ".." in the
            // folder's own order.
            folder.OnListed();
            content.AddEntry(".");
            content.AddEntry("..");
            foreach (var child in folder.Children)
            {
                content.AddEntry(child.Name);
            }

            return 0;
        }

        return -LibC.ENOENT;
    }

    public override int Open(ReadOnlySpan<byte> path, ref FuseFileInfo fi)
    {
        var item = FindItem(path);
        if (item is null)
        {
            return -LibC.ENOENT;
        }

        if (item is not IFileItem file)
        {
            return -LibC.EISDIR;
        }

        // Any write or truncate flag requires Edit access, while read-only opens skip the check.
        // The check runs before registration, so a refused open leaves no handle behind.
        if ((fi.flags & (LibC.O_WRONLY | LibC.O_RDWR | LibC.O_TRUNC)) != 0 && !_controller.ValidateAccess(item, DataClasses.AccessLevel.Edit))
        {
            return -LibC.EACCES;
        }

        // The same id is recorded in the monitor and in _openedItems; Dictionary.Add throws if the
        // id is already a key.
        var fileId = _openedFilesMonitor.FindFreeId();
        _openedFilesMonitor.AddOpenedFile(fileId, item);
        _openedItems.Add(fileId, item);

        if ((fi.flags & (LibC.O_WRONLY | LibC.O_RDWR)) != 0)
        {
            item.DemandWriteAccess();
        }

        foreach (var controller in _openCloseControllers)
            controller.OnOpened(item);

        // The handle is set before truncation, so later calls resolve this item by handle.
        fi.fh = (ulong)fileId;

        // O_TRUNC empties the content and stamps the write time only after the handle is fully
        // registered.
        if ((fi.flags & LibC.O_TRUNC) != 0)
        {
            file.Truncate(0);
            item.SetLastWriteTime(DateTime.UtcNow);
        }

        return 0;
    }

    public override void Release(ReadOnlySpan<byte> path, ref FuseFileInfo fi)
    {
        var fileId = (long)fi.fh;
        // The item is read from the monitor before it is removed there, because the close
        // notifications below need it.
        var item = _openedFilesMonitor[fileId];
        _openedFilesMonitor.RemoveOpenedFile(fileId);
        _openedItems.Remove(fileId, out var openedFile);
        // True when no other handle in _openedItems still points at this item. Example: handles 1
        // and 2 on one item. Releasing 1 leaves 2, so the flag is false and no OnClosed fires.
        // Releasing 2 sets it true, and OnClosed fires once.
        var lastFileClosed = openedFile is not null && !_openedItems.Values.Any(x => x == openedFile);

        foreach (var controller in _openCloseControllers)
        {
            // A handle without a dictionary entry (e.g. one from Create) has openedFile null, so
            // OnClosed(item) runs for it on every release.
            if (item != openedFile || lastFileClosed)
                controller.OnClosed(item);

            // When the monitor and dictionary items differ and the dictionary item has lost its
            // last handle, both items are reported closed.
            if (lastFileClosed && item != openedFile)
                controller.OnClosed(openedFile);
        }
    }
    
    public override int Read(ReadOnlySpan<byte> path, ulong offset, Span<byte> buffer, ref FuseFileInfo fi)
    {
        // A failed lookup is also answered with EISDIR, since null is not an IFileItem.
        if (FindItem(path, fi) is not IFileItem file)
        {
            return -LibC.EISDIR;
        }

        using var stream = file.GetStream();

        stream.Seek((long)offset, SeekOrigin.Begin);

        var nRead = 0;
        // One Stream.Read may return fewer bytes than asked, so reading loops until the buffer is
        // full or the stream ends. A short count then signals end of file.
        while (nRead < buffer.Length)
        {
            int b = stream.Read(buffer.Slice(nRead));
            if (b == 0)
            {
                break;
            }
            nRead += b;
        }

        return nRead;
    }

    public override int Access(ReadOnlySpan<byte> path, mode_t mode)
    {
        var item = FindItem(path);
        if (item is null)
        {
            return -LibC.ENOENT;
        }

        // Shifting st_mode right by six moves the owner permission bits into the low bits. Every
        // requested bit must be present: asking for read and write when only read is set leaves
        // the AND unequal to mode. A mode of zero passes for any existing item.
        if (((mode_t)(ushort)((ushort)GetStMode(item) >>> 6) & mode) != mode)
        {
            return -LibC.EACCES;
        }

        return 0;
    }

    public override int ChMod(ReadOnlySpan<byte> path, mode_t mode, ulong? fh)
    {
        var item = FindItem(path, fh);
        // Permission changes are refused with EPERM for every existing item.
        return item == null ? -LibC.ENOENT : - LibC.EPERM;
    }

    public override int Truncate(ReadOnlySpan<byte> path, ulong length, ulong? fh)
    {
        var item = FindItem(path, fh);
        if (item == null)
        {
            return -LibC.ENOENT;
        }

        if (item is not IFileItem file)
        {
            return -LibC.EISDIR;
        }

        // Checks run in a fixed order: missing item, then directory, then Edit access. The new
        // length is then applied and the write time stamped in UTC.
        if (!_controller.ValidateAccess(item, DataClasses.AccessLevel.Edit))
        {
            return -LibC.EACCES;
        }

        file.Truncate(length);
        item.SetLastWriteTime(DateTime.UtcNow);

        return 0;
    }

    public override int Write(ReadOnlySpan<byte> path, ulong offset, ReadOnlySpan<byte> buffer, ref FuseFileInfo fi)
    {
        // Unlike Read, a missing item is distinguished from a directory here.
        var item = FindItem(path, fi);

        if (item is null)
        {
            return -LibC.ENOENT;
        }

        if (item is not IFileItem file)
        {
            return -LibC.EISDIR;
        }

        // Each call opens its own stream and positions it at the offset before writing.
        using var stream = file.GetStream();

        stream.Seek((long)offset, SeekOrigin.Begin);
        stream.Write(buffer);
        // An empty write leaves the write time unchanged. The full buffer length is always
        // reported as written.
        if (!buffer.IsEmpty)
        {
            item.SetLastWriteTime(DateTime.UtcNow);
        }

        return buffer.Length;
    }

    public override int UpdateTimestamps(ReadOnlySpan<byte> path, ref timespec atime, ref timespec mtime, ulong? fh)
    {
        var item = FindItem(path, fh);

        if (item == null)
        {
            return -LibC.ENOENT;
        }

        var now = DateTime.Now;
        // UTIME_OMIT maps to default, which the checks below treat as "leave unchanged". UTIME_NOW
        // uses one local "now" for both fields. All values are converted with ToUniversalTime
        // before being stored.
        DateTime atimeDateTime = atime.IsOmit() ? default : atime.IsNow() ? now : atime.ToDateTime();
        DateTime mtimeDateTime = mtime.IsOmit() ? default : mtime.IsNow() ? now : mtime.ToDateTime();

        if (atimeDateTime != default)
            item.SetLastAccessTime(atimeDateTime.ToUniversalTime());
        if (mtimeDateTime != default)
            item.SetLastWriteTime(mtimeDateTime.ToUniversalTime());

        return 0;
    }

    public override int Create(ReadOnlySpan<byte> path, mode_t mode, ref FuseFileInfo fi)
    {
        // The parent is everything before the last '/'; e.g. "/a/b.txt" gives parent "/a" and name
        // "b.txt".
        SplitPathIntoParentAndName(path, out var parentPath, out var name);
        var parent = FindItem(parentPath);
        if (parent is null)
        {
            return -LibC.ENOENT;
        }

        if (parent is not IFolderItem folder)
        {
            return -LibC.ENOTDIR;
        }

        if (FindItem(path) is not null)
        {
            return -LibC.EEXIST;
        }

        // Nothing can be created directly in the root folder.
        if (folder.IsRoot)
        {
            return -LibC.EACCES;
        }

        // Temporary names skip the Create permission check, but prohibited extensions are refused
        // for every name.
        if (!_tempFileDetector.IsTempFile(name) &&
            !_controller.ValidateAccess(folder, DataClasses.AccessLevel.Create))
        {
            return -LibC.EACCES;
        }
        if (_fileTypesStorage.IsFileTypeProhibited(Path.GetExtension(name)))
            return -LibC.EACCES;

        ProjectItem newItem;
        // A file pending deletion at the same full path is restored and emptied instead of a new
        // item being created.
        if (_deleteQueue.TryRestoreFile(Path.Combine(folder.FullPath, name), out var restoredFile))
        {
            restoredFile.Truncate(0);
            newItem = restoredFile;
        }
        else
        {
            newItem = _controller.CreateFile(folder, name);
        }

        // The new handle is registered with the monitor only; no open/close controller is
        // notified.
        var fileId = _openedFilesMonitor.FindFreeId();
        _openedFilesMonitor.AddOpenedFile(fileId, newItem);
        fi.fh = (ulong)fileId;

        return 0;
    }

    public override int MkDir(ReadOnlySpan<byte> path, mode_t mode)
    {
        SplitPathIntoParentAndName(path, out var parentPath, out var name);
        var parent = FindItem(parentPath);
        if (parent is null)
        {
            return -LibC.ENOENT;
        }

        if (parent is not IFolderItem folder)
        {
            return -LibC.ENOTDIR;
        }

        if (FindItem(path) is not null)
        {
            return -LibC.EEXIST;
        }

        // Same check order as Create, but folders have no temp-name exemption, and the mode
        // argument is ignored.
        if (folder.IsRoot)
        {
            return -LibC.EACCES;
        }

        if (!_controller.ValidateAccess(folder, DataClasses.AccessLevel.Create))
        {
            return -LibC.EACCES;
        }

        _controller.CreateFolder(folder, name);

        return 0;
    }

    public override int Unlink(ReadOnlySpan<byte> path)
    {
        SplitPathIntoParentAndName(path, out var parentPath, out _);
        var parent = FindItem(parentPath);

        if (parent is null)
        {
            return -LibC.ENOENT;
        }

        if (parent is not IFolderItem)
        {
            return -LibC.ENOTDIR;
        }

        var item = FindItem(path);

        if (item is null)
        {
            return -LibC.ENOENT;
        }

        // TempFile items can be removed without Delete access.
        if (item is not TempFile && !_controller.ValidateAccess(item, DataClasses.AccessLevel.Delete))
        {
            return -LibC.EACCES;
        }

        // Removal goes through the delete queue, which Create consults through TryRestoreFile when
        // a name is reused.
        _deleteQueue.Delete(item, DeleteMode.DeleteContent);

        return 0;
    }

    public override int RmDir(ReadOnlySpan<byte> path)
    {
        SplitPathIntoParentAndName(path, out var parentPath, out _);
        var parent = FindItem(parentPath);

        if (parent is null)
        {
            return -LibC.ENOENT;
        }

        if (parent is not IFolderItem)
        {
            return -LibC.ENOTDIR;
        }

        var dir = FindItem(path);

        if (dir is null)
        {
            return -LibC.ENOENT;
        }

        // Access is checked before the type, so a file path without Delete rights gets EACCES
        // rather than ENOTDIR.
        if (!_controller.ValidateAccess(dir, DataClasses.AccessLevel.Delete))
        {
            return -LibC.EACCES;
        }

        if (dir is not IFolderItem folder)
        {
            return -LibC.ENOTDIR;
        }

        if (!folder.IsEmpty)
        {
            return -LibC.ENOTEMPTY;
        }

        _deleteQueue.Delete(dir, DeleteMode.DeleteContent);
        return 0;
    }

    public override int Rename(ReadOnlySpan<byte> oldPath, ReadOnlySpan<byte> newPath, int flags)
    {
        SplitPathIntoParentAndName(newPath, out var newParentPath, out var newName);

        var oldItem = FindItem(oldPath);
        if (oldItem is null)
        {
            return -LibC.ENOENT;
        }

        // Items directly under the root can be neither renamed nor moved.
        if (oldItem.Parent?.IsRoot ?? false)
        {
            return -LibC.EACCES;
        }

        if (oldItem is ProjectFile oldFile && oldFile.IsLocked)
        {
            return -LibC.EACCES;
        }

        // DemandMove is called only after the lock check, and a false result refuses the rename.
        if (!oldItem.DemandMove())
        {
            return -LibC.EACCES;
        }

        var targetItem = FindItem(newPath);
        if (targetItem is not null)
        {
            if ((flags & LibC.RENAME_NOREPLACE) != 0)
            {
                return -LibC.EEXIST;
            }

            // Renaming onto an existing different item merges the source into the target via
            // ReplaceWith. The source is then marked deleted unless RENAME_EXCHANGE is set. A
            // target equal to the source falls through to the ordinary rename path.
            if (targetItem != oldItem)
            {
                targetItem.ReplaceWith(oldItem);

                if ((flags & LibC.RENAME_EXCHANGE) == 0)
                    _deleteQueue.Delete(oldItem, DeleteMode.MarkAsDeleted);
                
                return 0;
            }
        }
        
        var oldParentFolder = oldItem.Parent;
        var newParent = FindItem(newParentPath);

        if (newParent is null)
        {
            return -LibC.ENOENT;
        }

        if (newParent is not IFolderItem newParentFolder)
        {
            return -LibC.ENOTDIR;
        }

        // HandleChangeTempState may take over the whole operation for files, returning success
        // before any parent comparison or access check below.
        if (oldItem is IFileItem oldFileItem && _controller.HandleChangeTempState(oldFileItem, newName, newParentFolder, restored => { }))
        {
            return 0;
        }

        // A rename in place needs EditAttributes only. A move needs Create on the destination,
        // Delete on the source and move validation, unless the new name is temporary.
        if (oldParentFolder == newParentFolder)
        {
            if (!_controller.ValidateAccess(oldItem, DataClasses.AccessLevel.EditAttributes))
            {
                return -LibC.EACCES;
            }
            oldItem.Rename(newName);
        }
        else
        {
            if (!_tempFileDetector.IsTempFile(newName))
            {
                if (!_controller.ValidateAccess(newParentFolder, DataClasses.AccessLevel.Create) ||
                    !_controller.ValidateAccess(oldItem, DataClasses.AccessLevel.Delete) ||
                    !_controller.ValidateMoveAccess(oldItem, oldParentFolder, newParentFolder))
                {
                    return -LibC.EACCES;
                }
            }

            oldItem.Move(newName, oldParentFolder, newParentFolder);
        }

        return 0;
    }

    public override int FSync(ReadOnlySpan<byte> path, int isDataSync, ref FuseFileInfo fi)
    {
        // A missing item or a folder counts as synced, with nothing flushed.
        if (FindItem(path, fi) is not IFileItem file)
        {
            return 0;
        }

        // Flushes a fresh stream from GetStream, not one kept from Open.
        using var stream = file.GetStream();
        stream.Flush();

        return 0;
    }

    private ProjectItem? FindItem(ReadOnlySpan<byte> path)
    {
        return _controller.GetProjectItemByPath(PathConvert(path));
    }

    private ProjectItem? FindItem(ulong fh)
    {
        // Looks the handle id up through the monitor's indexer.
        return _openedFilesMonitor[(long)fh];
    }

    private ProjectItem? FindItem(ReadOnlySpan<byte> path, FuseFileInfo fi)
    {
        // fi.fh is always tried first; the path is used only when the handle yields no item.
        return FindItem(fi.fh) ?? FindItem(path);
    }

    private ProjectItem? FindItem(ReadOnlySpan<byte> path, ulong? fh)
    {
        if (fh is not null)
        {
            var item = FindItem(fh.Value);
            if (item is not null)
            {
                return item;
            }
        }

        return FindItem(path);
    }

    private static void SplitPathIntoParentAndName(ReadOnlySpan<byte> path, out ReadOnlySpan<byte> parentPath, out string name)
    {
        // A path without '/' yields an empty parent; "/x" yields an empty slice as parent and "x"
        // as name.
        int i = path.LastIndexOf(PATH_SEPARATOR);
        if (i == -1)
        {
            parentPath = default;
            name = Decode(path);
        }
        else
        {
            parentPath = path.Slice(0, i);
            name = Decode(path.Slice(i + 1));
        }
    }

    private static IReadOnlyList<string> PathConvert(ReadOnlySpan<byte> path)
    {
        var result = new List<string>();

        // Empty segments are dropped, e.g. "/a//b/" becomes ["a","b"]. Each leading '/' is
        // skipped, "a" and "b" are added when a later '/' is found, and the loop ends once the
        // span is empty.
        while (!path.IsEmpty)
        {
            var index = path.IndexOf(PATH_SEPARATOR);
            if (index == -1)
            {
                result.Add(Decode(path));
                break;
            }

            if (index != 0)
            {
                var elementPath = path.Slice(0, index);
                result.Add(Decode(elementPath));
            }

            path = path.Slice(Convert.ToInt32(index + 1));
        }

        return result;
    }

    private static string Decode(ReadOnlySpan<byte> path)
    {
        // Each segment is decoded separately as UTF-8.
        return System.Text.Encoding.UTF8.GetString(path);
    }

    private mode_t GetStMode(ProjectItem item)
    {
        // Folders show as writable when the caller has Create access, and files when it has Edit
        // access, so GetAttr and Access both mirror per-item permissions.
        if (item.IsDirectory)
        {
            return _controller.ValidateAccess(item, DataClasses.AccessLevel.Create) ? FuseConst.ST_MODE_DIRECTORY_WRITABLE : FuseConst.ST_MODE_DIRECTORY_READONLY;
        }

        return _controller.ValidateAccess(item, DataClasses.AccessLevel.Edit) ? FuseConst.ST_MODE_FILE_WRITABLE : FuseConst.ST_MODE_FILE_READONLY;
    }
}
