/*
 * Implements WinFsp's FileSystemBase callbacks over the project item tree held by
 * IProjectItemsController. Each callback passes a lambda to Run, which invokes it on the
 * prioritized queue at IO priority and returns its status. Results are therefore kept in captured
 * locals and assigned to the out parameters only after Run returns. Open and Create register the
 * item with the opened files monitor and with every open-close controller, and Close uses the
 * returned open id to look the item up and unregister it. Deletes go through the delete queue,
 * from which Create can take a file back, and rights are checked per request through the
 * controller's ValidateAccess.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.Fuse.Utils;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Fsp;
using FileInfo = Fsp.Interop.FileInfo;
using VolumeInfo = Fsp.Interop.VolumeInfo;

namespace Welletec.Pilot.VirtualFileSystem.Fsp
{
    /// <summary>
    /// Answers WinFsp's requests for the project drive with the same rights and queues as the
    /// other drives: the file node is the project item, the file descriptor its open id in the
    /// opened files monitor. Each request runs on the storage queue.
    /// </summary>
    internal class FspVirtualDrive : FileSystemBase
    {
        /// <summary>
        /// Windows file attribute and create-option bits, compared with the values WinFsp passes
        /// in.
        /// </summary>
        private const uint FILE_ATTRIBUTE_READONLY = 0x1;
        private const uint FILE_ATTRIBUTE_HIDDEN = 0x2;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        /// <summary>
        /// Also the "leave unchanged" value in SetBasicInfo and the attribute value
        /// GetSecurityByName reports for an item it cannot find.
        /// </summary>
        private const uint INVALID_FILE_ATTRIBUTES = 0xFFFFFFFF;
        private const uint FILE_DIRECTORY_FILE = 0x1;
        private const uint FILE_WRITE_DATA = 0x2;
        private const uint FILE_APPEND_DATA = 0x4;

        /// <summary>
        /// Everyone may do everything as far as Windows checks; the drive checks the rights itself.
        /// </summary>
        private static readonly Lazy<byte[]> SecurityDescriptor = new Lazy<byte[]>(() => GetSecurityDescriptor("O:BAG:BAD:P(A;;FA;;;SY)(A;;FA;;;BA)(A;;FA;;;WD)"));

        private readonly IProjectItemsController _controller;
        private readonly IOpenedFilesMonitorController _openedFilesMonitor;
        private readonly IDeleteQueue _deleteQueue;
        private readonly ITempFileDetector _tempFileDetector;
        private readonly IEnumerable<IOpenCloseController> _openCloseControllers;
        private readonly IFileTypesStorage _fileTypesStorage;
        /// <summary>
        /// Every callback runs through this queue by way of Run.
        /// </summary>
        private readonly IPrioritizedQueue _queue;
        /// <summary>
        /// Only its drive root is used, to report the volume's sizes.
        /// </summary>
        private readonly string _cachePath;

        public FspVirtualDrive(IProjectItemsController controller,
            IOpenedFilesMonitorController openedFilesMonitor,
            IDeleteQueue deleteQueue,
            ITempFileDetector tempFileDetector,
            IEnumerable<IOpenCloseController> openCloseControllers,
            IFileTypesStorage fileTypesStorage,
            IPrioritizedQueue queue,
            string cachePath)
        {
            _controller = controller;
            _openedFilesMonitor = openedFilesMonitor;
            _deleteQueue = deleteQueue;
            _tempFileDetector = tempFileDetector;
            _openCloseControllers = openCloseControllers;
            _fileTypesStorage = fileTypesStorage;
            _queue = queue;
            _cachePath = cachePath;
        }

        /// <summary>
        /// The size and free space of the local disk that holds the cache.
        /// </summary>
        public override int GetVolumeInfo(out VolumeInfo volumeInfo)
        {
            volumeInfo = default(VolumeInfo);
            // If the path has no root, both sizes stay zero and only the label is set.
            var root = Path.GetPathRoot(_cachePath);
            if (!string.IsNullOrEmpty(root))
            {
                var driveInfo = new DriveInfo(root);
                volumeInfo.TotalSize = (ulong)driveInfo.TotalSize;
                volumeInfo.FreeSize = (ulong)driveInfo.AvailableFreeSpace;
            }
            volumeInfo.SetVolumeLabel(VirtualDriveLabel.Value);
            return STATUS_SUCCESS;
        }

        public override int GetSecurityByName(string fileName, out uint fileAttributes, ref byte[] securityDescriptor)
        {
            // Stays INVALID_FILE_ATTRIBUTES when the item is not found.
            var attributes = INVALID_FILE_ATTRIBUTES;
            var status = Run(() =>
            {
                var item = FindItem(fileName);
                if (item == null)
                    return STATUS_OBJECT_NAME_NOT_FOUND;
                attributes = GetAttributes(item);
                return STATUS_SUCCESS;
            });
            fileAttributes = attributes;
            // The caller's descriptor is replaced only on success.
            if (status == STATUS_SUCCESS)
                securityDescriptor = SecurityDescriptor.Value;
            return status;
        }

        public override int Open(string fileName, uint createOptions, uint grantedAccess, out object fileNode, out object fileDesc,
            out FileInfo fileInfo, out string normalizedName)
        {
            ProjectItem item = null;
            long openId = 0;
            var info = default(FileInfo);
            var status = Run(() =>
            {
                item = FindItem(fileName);
                if (item == null)
                    return STATUS_OBJECT_NAME_NOT_FOUND;

                // Either the write-data or the append-data bit counts as writing, so
                // FILE_APPEND_DATA alone is enough; opening a directory never counts as writing.
                var write = (grantedAccess & (FILE_WRITE_DATA | FILE_APPEND_DATA)) != 0 && !item.IsDirectory;
                // Write access is checked before any handle is registered.
                if (write && !_controller.ValidateAccess(item, AccessLevel.Edit))
                    return STATUS_ACCESS_DENIED;

                // The open is registered only after every check has passed, so a failed open
                // leaves no entry; the open id becomes WinFsp's file descriptor.
                openId = AddOpenedItem(item);
                if (write)
                    item.DemandWriteAccess();
                info = GetFileInfo(item);
                return STATUS_SUCCESS;
            });
            // On a failed status the node may still hold the found item, but the descriptor stays
            // 0.
            fileNode = item;
            fileDesc = openId;
            fileInfo = info;
            normalizedName = null;
            return status;
        }

        public override int Create(string fileName, uint createOptions, uint grantedAccess, uint fileAttributes, byte[] securityDescriptor,
            ulong allocationSize, out object fileNode, out object fileDesc, out FileInfo fileInfo, out string normalizedName)
        {
            ProjectItem item = null;
            long openId = 0;
            var info = default(FileInfo);
            var status = Run(() =>
            {
                var parts = SplitPath(fileName);
                // An empty path is the root itself, which cannot be created.
                if (parts.Count == 0)
                    return STATUS_ACCESS_DENIED;
                var name = parts.Last();
                // Fails when the parent is missing or is a file rather than a folder.
                if (!(_controller.GetProjectItemByPath(parts.Take(parts.Count - 1).ToList()) is IFolderItem folder))
                    return STATUS_OBJECT_PATH_NOT_FOUND;
                // Checked before the root and rights checks, so an existing name reports a
                // collision first.
                if (_controller.GetProjectItemByPath(parts) != null)
                    return STATUS_OBJECT_NAME_COLLISION;
                // Nothing is made at the top, whatever the person's rights.
                if (folder.IsRoot)
                    return STATUS_ACCESS_DENIED;

                // The FILE_DIRECTORY_FILE bit selects a folder; anything else makes a file.
                var isFolder = (createOptions & FILE_DIRECTORY_FILE) != 0;
                // Temporary files (an editor's scratch files) need no right to create.
                if ((isFolder || !_tempFileDetector.IsTempFile(name)) && !_controller.ValidateAccess(folder, AccessLevel.Create))
                    return STATUS_ACCESS_DENIED;

                if (isFolder)
                {
                    item = _controller.CreateFolder(folder, name);
                }
                else
                {
                    // Checked only for files, after the Create right; a folder name's extension is
                    // never checked.
                    if (_fileTypesStorage.IsFileTypeProhibited(Path.GetExtension(name)))
                        return STATUS_ACCESS_DENIED;
                    // A file at this path waiting to be deleted comes back emptied, so an editor
                    // that deletes a file and writes it anew keeps the same Pilot object.
                    if (_deleteQueue.TryRestoreFile(Path.Combine(folder.FullPath, name), out var restoredFile))
                    {
                        restoredFile.Truncate(0);
                        item = restoredFile;
                    }
                    else
                    {
                        item = _controller.CreateFile(folder, name);
                    }
                }

                // Folders and files are both registered as open, but only files demand write
                // access.
                openId = AddOpenedItem(item);
                if (!isFolder)
                    item.DemandWriteAccess();
                info = GetFileInfo(item);
                return STATUS_SUCCESS;
            });
            fileNode = item;
            fileDesc = openId;
            fileInfo = info;
            normalizedName = null;
            return status;
        }

        public override int Overwrite(object fileNode, object fileDesc, uint fileAttributes, bool replaceFileAttributes, ulong allocationSize,
            out FileInfo fileInfo)
        {
            var info = default(FileInfo);
            var status = Run(() =>
            {
                // The Edit right is checked again here, even though the file is already open; the
                // file is emptied rather than removed, and its write time is set to now.
                var item = (ProjectItem)fileNode;
                if (!(item is IFileItem file))
                    return STATUS_FILE_IS_A_DIRECTORY;
                if (!_controller.ValidateAccess(item, AccessLevel.Edit))
                    return STATUS_ACCESS_DENIED;
                file.Truncate(0);
                item.SetLastWriteTime(DateTime.UtcNow);
                info = GetFileInfo(item);
                return STATUS_SUCCESS;
            });
            fileInfo = info;
            return status;
        }

        /// <summary>
        /// The item goes to the delete queue, not at once, so a file written anew at its path is
        /// restored.
        /// </summary>
        public override void Cleanup(object fileNode, object fileDesc, string fileName, uint flags)
        {
            // Only the delete-on-close flag is acted on; every other cleanup returns at once
            // without touching the queue.
            if ((flags & CleanupDelete) == 0)
                return;
            Run(() =>
            {
                // DeleteContent here, where Rename uses MarkAsDeleted for a replaced source.
                _deleteQueue.Delete((ProjectItem)fileNode, DeleteMode.DeleteContent);
                return STATUS_SUCCESS;
            });
        }

        public override void Close(object fileNode, object fileDesc)
        {
            Run(() =>
            {
                // The descriptor is the open id from AddOpenedItem; it is removed even when the
                // monitor no longer holds the item, and the open-close controllers are told only
                // when it does.
                var openId = (long)fileDesc;
                var item = _openedFilesMonitor[openId];
                _openedFilesMonitor.RemoveOpenedFile(openId);
                if (item != null)
                {
                    foreach (var controller in _openCloseControllers)
                        controller.OnClosed(item);
                }
                return STATUS_SUCCESS;
            });
        }

        public override int Read(object fileNode, object fileDesc, IntPtr buffer, ulong offset, uint length, out uint bytesTransferred)
        {
            uint transferred = 0;
            var status = Run(() =>
            {
                if (!(fileNode is IFileItem file))
                    return STATUS_FILE_IS_A_DIRECTORY;
                // An offset at or past the size gives STATUS_END_OF_FILE with nothing transferred.
                if (offset >= (ulong)file.Size)
                    return STATUS_END_OF_FILE;

                // The loop runs because a single stream read may return fewer bytes than asked,
                // and it stops at the end of data. Example: Size 10, offset 6 and length 8 fill 4
                // bytes and report 4 transferred.
                var bytes = new byte[length];
                using (var stream = file.GetStream())
                {
                    stream.Seek((long)offset, SeekOrigin.Begin);
                    var read = 0;
                    while (read < bytes.Length)
                    {
                        var n = stream.Read(bytes, read, bytes.Length - read);
                        if (n == 0)
                            break;
                        read += n;
                    }
                    // Only the bytes actually read are copied into WinFsp's buffer.
                    Marshal.Copy(bytes, 0, buffer, read);
                    transferred = (uint)read;
                }
                return STATUS_SUCCESS;
            });
            bytesTransferred = transferred;
            return status;
        }

        public override int Write(object fileNode, object fileDesc, IntPtr buffer, ulong offset, uint length, bool writeToEndOfFile,
            bool constrainedIo, out uint bytesTransferred, out FileInfo fileInfo)
        {
            uint transferred = 0;
            var info = default(FileInfo);
            var status = Run(() =>
            {
                var item = (ProjectItem)fileNode;
                if (!(item is IFileItem file))
                    return STATUS_FILE_IS_A_DIRECTORY;

                var size = (ulong)file.Size;
                // An append ignores WinFsp's offset and writes at the current size.
                if (writeToEndOfFile)
                    offset = size;
                // Paging I/O writes no further than the file's end.
                if (constrainedIo)
                {
                    // Example: Size 100, offset 90 and length 20 are cut to 10 bytes; offset 100
                    // writes nothing and returns success with 0 transferred.
                    if (offset >= size)
                    {
                        info = GetFileInfo(item);
                        return STATUS_SUCCESS;
                    }
                    if (offset + length > size)
                        length = (uint)(size - offset);
                }

                // The data is copied out of the unmanaged buffer before the stream opens.
                var bytes = new byte[length];
                Marshal.Copy(buffer, bytes, 0, bytes.Length);
                using (var stream = file.GetStream())
                {
                    stream.Seek((long)offset, SeekOrigin.Begin);
                    stream.Write(bytes, 0, bytes.Length);
                }
                // A zero-length write still opens the stream, but it leaves the write time as it
                // was.
                if (length > 0)
                    item.SetLastWriteTime(DateTime.UtcNow);
                transferred = length;
                info = GetFileInfo(item);
                return STATUS_SUCCESS;
            });
            bytesTransferred = transferred;
            fileInfo = info;
            return status;
        }

        public override int Flush(object fileNode, object fileDesc, out FileInfo fileInfo)
        {
            var info = default(FileInfo);
            var status = Run(() =>
            {
                // A flush of the whole volume (no file) has nothing to do.
                if (fileNode is IFileItem file)
                {
                    using (var stream = file.GetStream())
                        stream.Flush();
                }
                // A volume-wide flush returns default file info.
                if (fileNode is ProjectItem item)
                    info = GetFileInfo(item);
                return STATUS_SUCCESS;
            });
            fileInfo = info;
            return status;
        }

        public override int GetFileInfo(object fileNode, object fileDesc, out FileInfo fileInfo)
        {
            var info = default(FileInfo);
            var status = Run(() =>
            {
                // WinFsp hands back the node that Open or Create returned, so the cast finds a
                // ProjectItem.
                info = GetFileInfo((ProjectItem)fileNode);
                return STATUS_SUCCESS;
            });
            fileInfo = info;
            return status;
        }

        /// <summary>
        /// Zero times and INVALID_FILE_ATTRIBUTES leave the value as it is; of the attributes
        /// only the hidden flag is kept.
        /// </summary>
        public override int SetBasicInfo(object fileNode, object fileDesc, uint fileAttributes, ulong creationTime, ulong lastAccessTime,
            ulong lastWriteTime, ulong changeTime, out FileInfo fileInfo)
        {
            var info = default(FileInfo);
            var status = Run(() =>
            {
                var item = (ProjectItem)fileNode;
                // Directories accept the call and keep their values, but their info is still
                // returned.
                if (item is IFileItem)
                {
                    // The read-only and directory bits come back from GetAttributes, never from
                    // what was passed here.
                    if (fileAttributes != INVALID_FILE_ATTRIBUTES)
                        item.SetIsHidden((fileAttributes & FILE_ATTRIBUTE_HIDDEN) != 0);
                    // Times arrive as FILETIME values, 100-nanosecond ticks since 1601 in UTC.
                    if (creationTime != 0)
                        item.SetCreationTime(DateTime.FromFileTimeUtc((long)creationTime));
                    if (lastAccessTime != 0)
                        item.SetLastAccessTime(DateTime.FromFileTimeUtc((long)lastAccessTime));
                    if (lastWriteTime != 0)
                        item.SetLastWriteTime(DateTime.FromFileTimeUtc((long)lastWriteTime));
                }
                info = GetFileInfo(item);
                return STATUS_SUCCESS;
            });
            fileInfo = info;
            return status;
        }

        /// <summary>
        /// The allocation size is not kept; only a new file size changes the content.
        /// </summary>
        public override int SetFileSize(object fileNode, object fileDesc, ulong newSize, bool setAllocationSize, out FileInfo fileInfo)
        {
            var info = default(FileInfo);
            var status = Run(() =>
            {
                var item = (ProjectItem)fileNode;
                if (!(item is IFileItem file))
                    return STATUS_FILE_IS_A_DIRECTORY;
                // A request that sets only the allocation size is answered with the current info
                // and no change.
                if (!setAllocationSize)
                {
                    // The same Edit check as Overwrite, after which the content is cut or extended
                    // to newSize.
                    if (!_controller.ValidateAccess(item, AccessLevel.Edit))
                        return STATUS_ACCESS_DENIED;
                    file.Truncate(newSize);
                    item.SetLastWriteTime(DateTime.UtcNow);
                }
                info = GetFileInfo(item);
                return STATUS_SUCCESS;
            });
            fileInfo = info;
            return status;
        }

        public override int CanDelete(object fileNode, object fileDesc, string fileName)
        {
            return Run(() =>
            {
                var item = (ProjectItem)fileNode;
                // Temporary files may be deleted without the right to delete.
                if (!(item is TempFile) && !_controller.ValidateAccess(item, AccessLevel.Delete))
                    return STATUS_ACCESS_DENIED;
                // Rights are checked first; a folder that still has children is refused even with
                // the right to delete.
                if (item is IFolderItem folder && !folder.IsEmpty)
                    return STATUS_DIRECTORY_NOT_EMPTY;
                return STATUS_SUCCESS;
            });
        }

        public override int Rename(object fileNode, object fileDesc, string fileName, string newFileName, bool replaceIfExists)
        {
            return Run(() =>
            {
                var oldItem = (ProjectItem)fileNode;
                // Projects are neither renamed nor moved.
                if (oldItem.Parent?.IsRoot ?? false)
                    return STATUS_ACCESS_DENIED;
                // A locked project file is never renamed or moved, and DemandMove has its say
                // before any path is looked at.
                if (oldItem is ProjectFile oldFile && oldFile.IsLocked)
                    return STATUS_ACCESS_DENIED;
                if (!oldItem.DemandMove())
                    return STATUS_ACCESS_DENIED;

                var newParts = SplitPath(newFileName);
                var newName = newParts.Last();
                var targetItem = _controller.GetProjectItemByPath(newParts);
                // A target that resolves to the source itself falls through to the ordinary rename
                // below.
                if (targetItem != null && targetItem != oldItem)
                {
                    if (!replaceIfExists)
                        return STATUS_OBJECT_NAME_COLLISION;
                    // The source's content goes into the target entry; the source is deleted.
                    if (!_controller.ValidateAccess(oldItem, AccessLevel.Delete) || !_controller.ValidateAccess(targetItem, AccessLevel.Edit))
                        return STATUS_ACCESS_DENIED;
                    // Needs Delete on the source and Edit on the target; the source is then queued
                    // with MarkAsDeleted, unlike Cleanup's DeleteContent.
                    targetItem.ReplaceWith(oldItem);
                    _deleteQueue.Delete(oldItem, DeleteMode.MarkAsDeleted);
                    return STATUS_SUCCESS;
                }

                var oldParentFolder = oldItem.Parent;
                if (!(_controller.GetProjectItemByPath(newParts.Take(newParts.Count - 1).ToList()) is IFolderItem newParentFolder))
                    return STATUS_OBJECT_PATH_NOT_FOUND;

                // A temporary file renamed to a project file's name (an editor's save) is handled
                // by the controller.
                if (oldItem is IFileItem oldFileItem && _controller.HandleChangeTempState(oldFileItem, newName, newParentFolder, restored => { }))
                    return STATUS_SUCCESS;

                // Within the same folder it is a plain rename and needs only EditAttributes.
                if (oldParentFolder == newParentFolder)
                {
                    if (!_controller.ValidateAccess(oldItem, AccessLevel.EditAttributes))
                        return STATUS_ACCESS_DENIED;
                    oldItem.Rename(newName);
                    return STATUS_SUCCESS;
                }

                // A move to a temporary name skips all three rights checks; any other move needs
                // Create on the target folder, Delete on the item and the controller's move check.
                if (!_tempFileDetector.IsTempFile(newName) &&
                    (!_controller.ValidateAccess(newParentFolder, AccessLevel.Create) ||
                     !_controller.ValidateAccess(oldItem, AccessLevel.Delete) ||
                     !_controller.ValidateMoveAccess(oldItem, oldParentFolder, newParentFolder)))
                    return STATUS_ACCESS_DENIED;

                oldItem.Move(newName, oldParentFolder, newParentFolder);
                return STATUS_SUCCESS;
            });
        }

        /// <summary>
        /// The folder's children in name order, after the marker (the last name WinFsp got).
        /// </summary>
        public override bool ReadDirectoryEntry(object fileNode, object fileDesc, string pattern, string marker, ref object context,
            out string fileName, out FileInfo fileInfo)
        {
            // The first call of a listing builds the whole sorted list once and keeps its
            // enumerator in context; later calls only advance it.
            if (context == null)
            {
                List<KeyValuePair<string, FileInfo>> entries = null;
                Run(() =>
                {
                    entries = new List<KeyValuePair<string, FileInfo>>();
                    if (fileNode is IFolderItem folder)
                    {
                        // The folder is told it was listed before its children are read.
                        folder.OnListed();
                        entries.AddRange(folder.Children
                            .Select(x => new KeyValuePair<string, FileInfo>(x.Name, GetFileInfo(x)))
                            .OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase));
                    }
                    return STATUS_SUCCESS;
                });
                // Example: entries a, b and c with marker "b" leave only c; a null marker keeps
                // them all.
                if (marker != null)
                    entries = entries.SkipWhile(x => StringComparer.OrdinalIgnoreCase.Compare(x.Key, marker) <= 0).ToList();
                context = entries.GetEnumerator();
            }

            // List<T>.Enumerator is a struct, so the advanced copy must be stored back into
            // context; otherwise every call would restart from the same position.
            var enumerator = (List<KeyValuePair<string, FileInfo>>.Enumerator)context;
            var hasNext = enumerator.MoveNext();
            context = enumerator;
            fileName = hasNext ? enumerator.Current.Key : null;
            fileInfo = hasNext ? enumerator.Current.Value : default(FileInfo);
            // False ends the listing; a node that is not a folder yields an empty listing.
            return hasNext;
        }

        private int Run(Func<int> action)
        {
            var status = STATUS_SUCCESS;
            // The status written inside the action is read after Invoke returns, so Invoke must
            // finish the action before returning or STATUS_SUCCESS would be reported.
            _queue.Invoke(() => status = action(), VirtualDriveQueuePriority.IO_OPERATIONS_PRIORITY);
            return status;
        }

        private long AddOpenedItem(ProjectItem item)
        {
            // A free id is taken from the monitor, then every open-close controller is told of the
            // open, in order.
            var openId = _openedFilesMonitor.FindFreeId();
            _openedFilesMonitor.AddOpenedFile(openId, item);
            foreach (var controller in _openCloseControllers)
                controller.OnOpened(item);
            return openId;
        }

        private ProjectItem FindItem(string fileName)
        {
            return _controller.GetProjectItemByPath(SplitPath(fileName));
        }

        /// <summary>
        /// "\a\b" gives ["a", "b"]; "\" gives none (the root).
        /// </summary>
        private static List<string> SplitPath(string fileName)
        {
            // Splits only on backslashes; RemoveEmptyEntries drops the empty segments that leading
            // or doubled separators leave.
            return fileName.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private uint GetAttributes(ProjectItem item)
        {
            uint attributes = 0;
            if (item.IsDirectory)
                attributes |= FILE_ATTRIBUTE_DIRECTORY;
            // Files appear writable only with the right to edit them.
            else if (!_controller.ValidateAccess(item, AccessLevel.Edit))
                attributes |= FILE_ATTRIBUTE_READONLY;
            if (item.IsHidden)
                attributes |= FILE_ATTRIBUTE_HIDDEN;
            // Example: an editable, non-hidden file collects no bits and is reported as
            // FILE_ATTRIBUTE_NORMAL, while a hidden folder gives DIRECTORY | HIDDEN.
            return attributes == 0 ? FILE_ATTRIBUTE_NORMAL : attributes;
        }

        private FileInfo GetFileInfo(ProjectItem item)
        {
            // Folders report size 0.
            var size = item is IFileItem file ? (ulong)file.Size : 0;
            return new FileInfo
            {
                FileAttributes = GetAttributes(item),
                FileSize = size,
                AllocationSize = (size + 4095) / 4096 * 4096,
                CreationTime = ToFileTime(item.CreationTime),
                LastAccessTime = ToFileTime(item.LastAccessTime),
                LastWriteTime = ToFileTime(item.LastWriteTime),
                ChangeTime = ToFileTime(item.LastWriteTime)
            };
        }

        private static ulong ToFileTime(DateTime time)
        {
            // Times before 1601 (no time stored) are given as 1601.
            return time <= DateTime.FromFileTimeUtc(0) ? 0 : (ulong)time.ToFileTimeUtc();
        }

        private static byte[] GetSecurityDescriptor(string sddl)
        {
            // RawSecurityDescriptor parses the SDDL, and GetBinaryForm writes its self-relative
            // binary form into a buffer of exactly BinaryLength bytes.
            var descriptor = new RawSecurityDescriptor(sddl);
            var bytes = new byte[descriptor.BinaryLength];
            descriptor.GetBinaryForm(bytes, 0);
            return bytes;
        }
    }
}
