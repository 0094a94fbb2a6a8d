/*
 * Serves file-system requests for a virtual drive. Each public handler reads its arguments from a
 * marshaller op, checks and changes project items through the controller, and passes a numeric
 * result code to op.Complete, mostly from a finally block. Open, Move and Replace register items
 * under open ids in the opened-files monitor, and later handlers find their item by that id. The
 * handlers share an open-sequence counter, a set of open ids whose items are deleted when the
 * handle closes, and a table of listing positions. Access levels, file types and flags are plain
 * integers that must match the values the op objects send and receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;
using static Pfm;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    /// <summary>
    /// Handlers are called one op at a time with their own op object, while the fields below
    /// persist across calls and tie later requests to earlier ones.
    /// </summary>
    public class VirtualDrive : IVirtualDrive, FormatterDispatch
    {
        /// <summary>
        /// Result codes passed to op.Complete; everything except ErrorSuccess aborts the request,
        /// and the finally blocks still report the code.
        /// </summary>
        private const int ErrorSuccess = 0;
        private const int ErrorInvalid = 4;
        private const int ErrorAccessDenied = 5;
        private const int ErrorNotFound = 8;
        private const int ErrorParentNotFound = 9;
        private const int ErrorNotEmpty = 13;

        /// <summary>
        /// Access levels are compared with &lt; and &gt;=, so their order matters: a request at
        /// level 5 or above counts as a write, above 2 counts as more than a read, and exactly 4 is
        /// a delete request.
        /// </summary>
        private const int AccessLevelReadData = 2;
        private const int AccessLevelDelete = 4;
        private const int AccessLevelWriteData = 5;

        /// <summary>
        /// createFileType values from an open request: none means only an existing item may be
        /// opened, file means create a file, and any other value makes Open create a folder.
        /// </summary>
        private const int CreateFileTypeNone = 0;
        private const int CreateFileTypeFile = 1;

        /// <summary>
        /// fileType values written into Attribs; GetFileType maps a null item to FileTypeNone.
        /// </summary>
        private const int FileTypeNone = 0;
        private const int FileTypeFile = 1;
        private const int FileTypeFolder = 2;

        /// <summary>
        /// Bits combined in the file flags word; FlushFile reads only the hidden bit, and
        /// GetFileFlags can set both.
        /// </summary>
        private const int FileFlagReadOnly = 1;
        private const int FileFlagHidden = 2;

        /// <summary>
        /// Bit in the flush flags that asks FlushFile to return fresh open attributes.
        /// </summary>
        private const int FlushFileAttribs = 1;

        /// <summary>
        /// Extra flag reported for stored items whose storage state is InRecycleBin.
        /// </summary>
        private const int ExtraFlagDeleted = 4;

        /// <summary>
        /// Lower bound for reported times, because DateTime.ToFileTime throws for values earlier
        /// than file time zero.
        /// </summary>
        private static readonly DateTime MinFileTime = DateTime.FromFileTime(0);

        /// <summary>
        /// Incremented once by each FillOpenAttributes call, so every open, access, flush or move
        /// reply gets a new sequence number for its open id.
        /// </summary>
        private long _lastOpenSequence;
        private readonly IProjectItemsController _controller;
        private readonly IDeleteQueue _deleteQueue;
        private readonly IOpenedFilesMonitorController _openedFilesMonitor;
        private readonly ITempFileDetector _tempFileDetector;
        private readonly IVirtualDriveListener _virtualDriveListener;
        private readonly IStorageSettings _settings;
        private readonly string _cachePath;

        /// <summary>
        /// Observers that are told when an item is opened with read access or more, and when its
        /// handle is closed.
        /// </summary>
        private readonly IEnumerable<IOpenCloseController> _openCloseControllers;
        private readonly ClientFeatures _clientFeatures;
        private readonly IContextThreadDispatcher _storageDispatcher;
        /// <summary>
        /// Open ids whose item was marked deleted; Close deletes the item's content once it removes
        /// such an id, and OnRestored drops the id again.
        /// </summary>
        private readonly HashSet<long> _deleteOnClose = new HashSet<long>();
        /// <summary>
        /// Listing position per list id: how many children the previous List calls already handed
        /// to the op, so a listing that spans several calls resumes where it stopped.
        /// </summary>
        private readonly Dictionary<long, int> _listPositions = new Dictionary<long, int>();

        public VirtualDrive(
            IProjectItemsController controller,
            IDeleteQueue deleteQueue,
            IOpenedFilesMonitorController openedFilesMonitor,
            ITempFileDetector tempFileDetector,
            IVirtualDriveListener virtualDriveListener,
            IStorageSettings settings,
            string cachePath,
            IEnumerable<IOpenCloseController> openCloseControllers,
            ClientFeatures clientFeatures,
            IContextThreadDispatcher storageDispatcher)
        {
            // The first five dependencies are required and throw on null; settings, cache path,
            // observers, features and dispatcher are stored without checks.
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _deleteQueue = deleteQueue ?? throw new ArgumentNullException(nameof(deleteQueue));
            _openedFilesMonitor = openedFilesMonitor ?? throw new ArgumentNullException(nameof(openedFilesMonitor));
            _tempFileDetector = tempFileDetector ?? throw new ArgumentNullException(nameof(tempFileDetector));
            _virtualDriveListener = virtualDriveListener ?? throw new ArgumentNullException(nameof(virtualDriveListener));
            _settings = settings;
            _cachePath = cachePath;
            _openCloseControllers = openCloseControllers;
            _clientFeatures = clientFeatures;
            _storageDispatcher = storageDispatcher;
        }

        /// <summary>
        /// Registers an item under an open id; FillOpenAttributes looks items up by that id, so
        /// this must run before it.
        /// </summary>
        private void AddOpenProjectItem(long id, ProjectItem item)
        {
            _openedFilesMonitor.AddOpenedFile(id, item);
        }

        private void RemoveOpenProjectItem(long id)
        {
            _openedFilesMonitor.RemoveOpenedFile(id);
        }

        /// <summary>
        /// Opens an existing item or creates a new one; openExists tells the caller which case
        /// happened and openAttribs carries the resulting open id, sequence and attributes.
        /// </summary>
        public void Open(MarshallerOpenOp op)
        {
            var nameParts = op.NameParts();
            var createFileType = op.CreateFileType();
            var newCreateOpenId = op.NewCreateOpenId();
            var newExistingOpenId = op.NewExistingOpenId();
            var existingOpenAccessLevel = op.ExistingAccessLevel();

            // Each early return leaves retCode as set, and the finally block reports it together
            // with openExists and openAttribs.
            int retCode = ErrorSuccess;
            bool openExists = false;
            OpenAttribs openAttribs = new OpenAttribs();

            try
            {
                // Paths of the special two-part form open a read-only item by id and skip all the
                // checks below.
                if (HandleOpenByUri(nameParts, newExistingOpenId, openAttribs))
                {
                    openExists = true;
                    return;
                }

                // A null lookup result means the path does not exist yet, which leads to the
                // create branch.
                ProjectItem projectItem = _controller.GetProjectItemByPath(nameParts);
                openExists = projectItem != null;
                if (projectItem != null)
                {
                    // The parent is looked up only to decide whether the access-denied warning
                    // below is shown for an item at the disk root.
                    ProjectItem parent = _controller.GetProjectItemByPath(nameParts.Take(nameParts.Length - 1).ToArray());
                    // Despite the name, this holds the EditFiles check on the item itself; it
                    // decides whether writing is allowed and whether read or write access is
                    // granted.
                    var isParentHaveDeleteAccess = _controller.ValidateAccess(projectItem, AccessLevel.EditFiles);

                    // A delete open fails without Delete rights unless the item is a TempFile;
                    // temp files can always be opened for delete.
                    if (existingOpenAccessLevel == AccessLevelDelete &&
                        !(projectItem is TempFile) && !_controller.ValidateAccess(projectItem, AccessLevel.Delete))
                    {
                        // The warning appears only for items whose parent is the disk root and
                        // whose names are not temp-file names; a name longer than 15 characters is
                        // shortened, so a 20-character name shows its first 14 characters and
                        // "...".
                        if (parent.IsDiskRoot() && !_tempFileDetector.IsTempFile(projectItem.Name))
                        {
                            _controller.RaiseProjectFilesNotification(
                                Resources.ProjectFilesWarnigTitle,
                                string.Format(Resources.ProjectFilesNoDeleteRootAccessStringFormat, projectItem.Name.Length > 15 ? projectItem.Name.Substring(0, 14) + "..." : projectItem.Name));
                        }
                        retCode = ErrorAccessDenied;
                        return;
                    }

                    // A write open of an existing item without EditFiles rights is refused only
                    // when no create type was given; with a create type it goes on and is granted
                    // read access below.
                    if (existingOpenAccessLevel >= AccessLevelWriteData && !isParentHaveDeleteAccess
                        && createFileType == CreateFileTypeNone)
                    {
                        retCode = ErrorAccessDenied;
                        return;
                    }

                    long openId, sequenceId;
                    // An item that already has an open id keeps it, so repeated opens of the same
                    // item share one id; only a first open registers the new existing-open id.
                    if (!projectItem.TryGetOpenId(out openId, out sequenceId))
                    {
                        AddOpenProjectItem(newExistingOpenId, projectItem);
                        openId = newExistingOpenId;
                    }

                    // Only write opens ask the item for write access; read and delete opens leave
                    // it as it is.
                    if (existingOpenAccessLevel >= AccessLevelWriteData)
                    {
                        projectItem.DemandWriteAccess();
                    }
                    // Opening an outdated item with more than read access warns once; the flag on
                    // the item stops a warning on each later open.
                    if (projectItem.State == ProjectFileState.Outdated && existingOpenAccessLevel > AccessLevelReadData &&
                        !projectItem.SuppressOutdatedNotification) //to prevent several notifications on one file
                    {
                        projectItem.SuppressOutdatedNotification = true;
                        _controller.RaiseProjectFilesNotification(
                            Resources.ProjectFilesWarnigTitle,
                            string.Format(Resources.OutdatedFileWasOpenedFormatString, projectItem.Name));
                    }

                    // The granted level is write when EditFiles passed and read otherwise,
                    // whatever level was requested.
                    var accessLevel = AccessLevelWriteData;
                    if (!isParentHaveDeleteAccess)
                        accessLevel = AccessLevelReadData;

                    FillOpenAttributes(openId, openAttribs, accessLevel);
                    // Observers are told about opens at read level or higher; lower-level opens,
                    // such as attribute-only ones, are not reported.
                    if (existingOpenAccessLevel >= AccessLevelReadData)
                    {
                        foreach (var openCloseController in _openCloseControllers)
                        {
                            openCloseController.OnOpened(projectItem);
                        }
                    }
                }
                else
                {
                    // Create branch: with no create type, a missing path is simply not found.
                    if (createFileType == CreateFileTypeNone)
                    {
                        retCode = ErrorNotFound;
                        return;
                    }

                    // Prohibited extensions are refused before the parent is looked up, with the
                    // same warning text as a create at the root.
                    if (_settings.IsFileTypeProhibited(Path.GetExtension(nameParts.Last())))
                    {
                        _controller.RaiseProjectFilesNotification(
                            Resources.ProjectFilesWarnigTitle,
                            Resources.ProjectFilesNoCreateRootAccessStringFormat);
                        retCode = ErrorAccessDenied;
                        return;
                    }

                    // The parent path is the name parts without the last one; a missing parent
                    // gives ErrorParentNotFound.
                    var parent = (IFolderItem)_controller.GetProjectItemByPath(nameParts.Take(nameParts.Length - 1).ToArray());
                    if (parent == null)
                    {
                        retCode = ErrorParentNotFound;
                        return;
                    }

                    // Temp-file names are checked on the last name part; they skip the
                    // create-rights check below and the root warning, though a create at the root
                    // is still refused.
                    bool isTempFileNamed = nameParts.Any() && _tempFileDetector.IsTempFile(nameParts.Last());

                    // Nothing may be created directly in the root; the warning is shown only for
                    // names that are not temp-file names.
                    if (parent.IsRoot)
                    {
                        if(!isTempFileNamed)
                            _controller.RaiseProjectFilesNotification(
                                Resources.ProjectFilesWarnigTitle,
                                Resources.ProjectFilesNoCreateRootAccessStringFormat);

                        retCode = ErrorAccessDenied;
                        return;
                    }

                    // A file with a temp-file name may be created without Create rights on the
                    // parent; folders and other names need them.
                    if (!(createFileType == CreateFileTypeFile && isTempFileNamed) &&
                        !_controller.ValidateAccess(parent, AccessLevel.Create))
                    {
                        // WebDrive clients get an extra message before the general no-access
                        // message, which is raised in every case.
                        if (_clientFeatures == ClientFeatures.WebDrive)
                            _controller.RaiseProjectFilesNotification(
                               Resources.ProjectFilesWarnigTitle,
                               Resources.ProjectFilesNoCreateECMAccessString);

                        retCode = ErrorAccessDenied;
                        _controller.RaiseProjectFilesNotification(
                                                Resources.ProjectFilesWarnigTitle,
                                                Resources.NoAccessToPerformAction);

                        return;
                    }

                    ProjectFile file = null;
                    // A file that is still in the delete queue under the same full path is brought
                    // back and emptied instead of being created anew.
                    if (createFileType == CreateFileTypeFile &&
                        _deleteQueue.TryRestoreFile(Path.Combine(parent.FullPath, nameParts.Last()), out file))
                    {
                        OnRestored(file);
                        // The restored file is truncated to zero length and unhidden, so it looks
                        // like a new empty file.
                        ClearFile(file);
                        projectItem = file;
                    }
                    else
                    {
                        projectItem = createFileType == CreateFileTypeFile
                           ? _controller.CreateFile(parent, nameParts.Last())
                           : _controller.CreateFolder(parent, nameParts.Last());
                    }

                    // A newly created or restored item always opens with write access, under the
                    // new create-open id.
                    var accessLevel = AccessLevelWriteData;
                    projectItem.DemandWriteAccess();
                    AddOpenProjectItem(newCreateOpenId, projectItem);
                    FillOpenAttributes(newCreateOpenId, openAttribs, accessLevel);
                }
            }
            finally
            {
                // Runs on every path, including exceptions, so the request is always answered.
                op.Complete(retCode, openExists, openAttribs);
            }
        }

        /// <summary>
        /// Handles the two-part path whose first part is the fixed marker and whose second part has
        /// a GUID as its name without extension, for example a GUID followed by ".pdf"; any other
        /// shape returns false and Open goes on.
        /// </summary>
        private bool HandleOpenByUri(string[] nameParts, long newExistingOpenId, OpenAttribs openAttribs)
        {
            if (nameParts.Length != 2)
            {
                return false;
            }

            // The marker must match exactly, since string comparison with != is case-sensitive.
            if (nameParts[0] != "@.getfilebyid.@")
            {
                return false;
            }

            var name = nameParts[1];
            // The extension is ignored while parsing, but the full name is passed to
            // CreateUriFile.
            if (!Guid.TryParse(Path.GetFileNameWithoutExtension(name), out var uriId))
            {
                return false;
            }

            var uriProjectItem = _controller.CreateUriFile(uriId, name);
            // As in Open, an item that already has an open id reuses it; the grant is always
            // read-only.
            if (!uriProjectItem.TryGetOpenId(out var openId, out _))
            {
                _openedFilesMonitor.AddOpenedFile(newExistingOpenId, uriProjectItem);
                openId = newExistingOpenId;
            }
            FillOpenAttributes(openId, openAttribs, AccessLevelReadData);
            return true;
        }

        /// <summary>
        /// Empties a file's content and clears its hidden flag; disposing the stream ends the
        /// truncation before the flag changes.
        /// </summary>
        private void ClearFile(ProjectFile projectFile)
        {
            using (var stream = projectFile.GetStream())
            {
                stream.SetLength(0);
            }
            projectFile.SetIsHidden(false);
        }

        /// <summary>
        /// Ends a handle: unregisters the item, notifies observers and deletes content that was
        /// marked for deletion on this handle.
        /// </summary>
        public void Close(MarshallerCloseOp op)
        {
            var openId = op.OpenId();
            var openSequence = op.OpenSequence();
            int retCode = ErrorSuccess;

            try
            {
                // An unknown open id is ErrorInvalid.
                var projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                // When CheckCloseSequence returns false, the close reports success but leaves the
                // item registered and the delete mark in place.
                if (!projectItem.CheckCloseSequence(openId, openSequence))
                {
                    return;
                }

                RemoveOpenProjectItem(openId);

                foreach (var openCloseController in _openCloseControllers)
                {
                    openCloseController.OnClosed(projectItem);
                }

                // Remove returns true only if a delete was pending for this handle, so content is
                // deleted at most once and only after observers saw the close.
                if (_deleteOnClose.Remove(openId))
                {
                    _deleteQueue.Delete(projectItem, DeleteMode.DeleteContent);
                }
            }
            finally
            {
                op.Complete(retCode);
            }
        }

        /// <summary>
        /// Changes the access level of an open handle; a write-level request needs EditFiles rights
        /// and asks the item for write access, and attributes are refreshed with the new level and
        /// a new sequence.
        /// </summary>
        public void Access(MarshallerAccessOp op)
        {
            long openId = op.OpenId();
            int newOpenAccessLevel = op.AccessLevel();

            OpenAttribs attribs = new OpenAttribs();
            int retCode = ErrorSuccess;

            try
            {
                var projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    retCode =  ErrorInvalid;
                    return;
                }

                // Lower levels are granted without any rights check.
                if (newOpenAccessLevel >= AccessLevelWriteData && !_controller.ValidateAccess(projectItem, AccessLevel.EditFiles))
                {
                    retCode = ErrorAccessDenied;
                    return;
                }

                if (newOpenAccessLevel >= AccessLevelWriteData)
                {
                    projectItem.DemandWriteAccess();
                }
                FillOpenAttributes(openId, attribs, newOpenAccessLevel);
            }
            finally
            {
                op.Complete(retCode, attribs);
            }
        }

        /// <summary>
        /// Marks an open item as deleted; the content is deleted later, when the handle closes.
        /// </summary>
        public void Delete(MarshallerDeleteOp op)
        {
            long openId = op.OpenId();
            int retCode = ErrorSuccess;

            try
            {
                var projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                // TempFile items skip the Delete rights check, as they do in Open.
                if (!(projectItem is TempFile) && !_controller.ValidateAccess(projectItem, AccessLevel.Delete))
                {
                    retCode = ErrorAccessDenied;
                    return;
                }

                var folderItem = projectItem as IFolderItem;
                // Only folders with children are refused; files and empty folders go on.
                if (folderItem != null && !folderItem.IsEmpty)
                {
                    retCode = ErrorNotEmpty;
                    return;
                }

                // The delete is tied to this open id, so Close on the same id finishes it.
                MarkAsDeleted(openId, projectItem);
            }
            finally
            {
                op.Complete(retCode);
            }
        }

        /// <summary>
        /// Applies attribute and time changes from a flush request; a time of zero means leave that
        /// time unchanged.
        /// </summary>
        public void FlushFile(MarshallerFlushFileOp op)
        {
            long openId = op.OpenId();
            int flushFlags = op.FlushFlags();
            int fileFlags = op.FileFlags();
            long createTime = op.CreateTime();
            long accessTime = op.AccessTime();
            long writeTime = op.WriteTime();
            long changeTime = op.ChangeTime();

            OpenAttribs attribs = new OpenAttribs();
            int retCode = ErrorSuccess;

            try
            {
                var projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                if (!_controller.ValidateAccess(projectItem, AccessLevel.EditFiles))
                {
                    retCode = ErrorAccessDenied;
                    return;
                }

                // The flags word is ignored when it equals fileFlagsInvalid; otherwise only the
                // hidden bit is applied and read-only is not set here.
                if (fileFlags != fileFlagsInvalid)
                {
                    projectItem.SetIsHidden((fileFlags & FileFlagHidden) != 0);
                }

                // Times arrive as file times and are stored in UTC.
                if (createTime != 0)
                {
                    projectItem.SetCreationTime(DateTime.FromFileTime(createTime).ToUniversalTime());
                }

                if (accessTime != 0)
                {
                    projectItem.SetLastAccessTime(DateTime.FromFileTime(accessTime).ToUniversalTime());
                }

                // Both change time and write time set the last write time; when both are nonzero,
                // the write time, applied second, wins.
                if (changeTime != 0)
                {
                    projectItem.SetLastWriteTime(DateTime.FromFileTime(changeTime).ToUniversalTime());
                }

                if (writeTime != 0)
                {
                    projectItem.SetLastWriteTime(DateTime.FromFileTime(writeTime).ToUniversalTime());
                }

                // Attributes are returned only when requested, and always report write access.
                if ((flushFlags & FlushFileAttribs) != 0)
                {
                    FillOpenAttributes(openId, attribs, AccessLevelWriteData);
                }
            }
            finally
            {
                op.Complete(retCode, attribs);
            }
        }

        /// <summary>
        /// Streams a folder's children into the op in pages; a listing split over several calls
        /// resumes from the position stored under its list id.
        /// </summary>
        public void List(MarshallerListOp op)
        {
            long openId = op.OpenId();
            long listId = op.ListId();

            int retCode = ErrorSuccess;
            bool noMore = true;

            try
            {
                var projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                var folderItem = projectItem as IFolderItem;
                if (folderItem != null)
                {
                    folderItem.OnListed();
                    int skip;
                    // TryGetValue leaves skip at 0 for a list id with no position yet, so a new
                    // listing starts at the first child.
                    _listPositions.TryGetValue(listId, out skip);
                    var children = folderItem.Children.Skip(skip);
                    foreach (var item in children)
                    {
                        Attribs attribs = new Attribs();
                        // A child whose attributes cannot be read is left out of the listing and
                        // does not stop it.
                        try
                        {
                            FillAttributes(item, attribs);
                        }
                        catch 
                        {
                            continue;
                        }
                        // op.Add returns false when the op takes no more entries; that entry was
                        // not accepted, so skip is not advanced and the next call offers it again.
                        bool shouldContinue = op.Add(attribs, item.Name);
                        if (!shouldContinue)
                        {
                            // With 5 children and skip at 2 when Add refuses, 2 >= 5 is false and
                            // noMore reports that more entries remain.
                            noMore = skip >= folderItem.Children.Count();
                            return;
                        }
                        // The position is stored after each accepted entry, so it stays correct
                        // however the loop ends; a listing that runs to the end keeps noMore true.
                        skip++;
                        _listPositions[listId] = skip;
                    }
                }
            }
            finally
            {
                op.Complete(retCode, noMore);
            }
        }

        /// <summary>
        /// Ends a listing by dropping its stored position; the open id must still be registered, or
        /// the position stays stored.
        /// </summary>
        public void ListEnd(MarshallerListEndOp op)
        {
            long openId = op.OpenId();
            long listId = op.ListId();
            int retCode = ErrorSuccess;

            try
            {
                if (!_openedFilesMonitor.ContainsKey(openId))
                {
                    retCode = ErrorInvalid;
                    return;
                }

                _listPositions.Remove(listId);
            }
            finally
            {
                op.Complete(retCode);
            }
        }

        /// <summary>
        /// Reads from an open file at the given offset; actSize may be less than requested near the
        /// end of the file and 0 past it.
        /// </summary>
        public void Read(MarshallerReadOp op)
        {
            long openId = op.OpenId();
            long fileOffset = op.FileOffset();
            int requestedSize = op.RequestedSize();
            byte[] data = op.Data();
            var retCode = ErrorSuccess;
            int actSize = 0;

            try
            {
                var projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                var fileItem = projectItem as IFileItem;
                if (fileItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                using (var stream = fileItem.GetStream())
                {
                    stream.Seek(fileOffset, SeekOrigin.Begin);
                    // The stream is opened and disposed for each read, so no stream stays open
                    // between requests.
                    actSize = stream.Read(data, 0, requestedSize);
                }
            }
            finally
            {
                op.Complete(retCode, actSize);
            }
        }

        /// <summary>
        /// Writes requestedSize bytes at the offset after an EditFiles check; folders and unknown
        /// ids give ErrorInvalid.
        /// </summary>
        public void Write(MarshallerWriteOp op)
        {
            long openId = op.OpenId();
            long fileOffset = op.FileOffset();
            byte[] data = op.Data();
            int requestedSize = op.RequestedSize();
            int writtenSize = 0;
            var retCode = ErrorSuccess;

            try
            {
                var projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                var fileItem = projectItem as IFileItem;
                if (fileItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                if (!_controller.ValidateAccess(projectItem, AccessLevel.EditFiles))
                {
                    retCode = ErrorAccessDenied;
                    return;
                }

                using (var stream = fileItem.GetStream())
                {
                    stream.Seek(fileOffset, SeekOrigin.Begin);
                    stream.Write(data, 0, requestedSize);
                }
                // writtenSize is set only after the write returns, so a failed write reports 0
                // bytes.
                writtenSize = requestedSize;
            }
            finally
            {
                op.Complete(retCode, writtenSize);
                // The listener is told after every write request, including refused or failed
                // ones, and only after the op is completed.
                _virtualDriveListener.OnWrite();
            }
        }

        /// <summary>
        /// Truncates or extends an open file to fileSize, with the same checks and listener call as
        /// Write.
        /// </summary>
        public void SetSize(MarshallerSetSizeOp op)
        {
            var openId = op.OpenId();
            var fileSize = op.FileSize();
            var retCode = ErrorSuccess;

            try
            {
                var projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                var fileItem = projectItem as IFileItem;
                if (fileItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                if (!_controller.ValidateAccess(projectItem, AccessLevel.EditFiles))
                {
                    retCode = ErrorAccessDenied;
                    return;
                }

                using (var stream = fileItem.GetStream())
                {
                    stream.SetLength(fileSize);
                }
            }
            finally
            {
                op.Complete(retCode);
                _virtualDriveListener.OnWrite();
            }
        }

        /// <summary>
        /// Renames or moves the source item to the target path; if a different item already exists
        /// there, nothing moves and the target is opened instead.
        /// </summary>
        public void Move(MarshallerMoveOp op)
        {
            long sourceOpenId = op.SourceOpenId();
            var targetNameParts = op.TargetNameParts();
            var deleteSource = op.DeleteSource();
            var newExistingOpenId = op.NewExistingOpenId();
            var existingOpenAccessLevel = op.ExistingAccessLevel();

            bool targetExists = false;
            OpenAttribs openAttribs = new OpenAttribs();
            int retCode = ErrorSuccess;

            try
            {
                var existingProjectItem = _openedFilesMonitor[sourceOpenId];
                if (existingProjectItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                if (!existingProjectItem.DemandMove())
                {
                    retCode = ErrorAccessDenied;
                    return;
                }

                var projectItem = _controller.GetProjectItemByPath(targetNameParts);
                // A target that resolves to the source item itself does not count as existing, so
                // a rename to the same item proceeds.
                targetExists = projectItem != null && existingProjectItem != projectItem;
                if (targetExists)
                {
                    // For a write-level request on an existing target, Delete rights are checked
                    // on the source item, not the target.
                    if (existingOpenAccessLevel >= AccessLevelWriteData && !_controller.ValidateAccess(existingProjectItem, AccessLevel.Delete))
                    {
                        retCode = ErrorAccessDenied;
                        return;
                    }

                    // The existing target is opened like in Open, reusing its open id if it has
                    // one, and granted exactly the requested level.
                    long openId, unusedSequenceId;
                    if (!projectItem.TryGetOpenId(out openId, out unusedSequenceId))
                    {
                        AddOpenProjectItem(newExistingOpenId, projectItem);
                        openId = newExistingOpenId;
                    }
                    if (existingOpenAccessLevel >= AccessLevelWriteData)
                    {
                        projectItem.DemandWriteAccess();
                    }
                    FillOpenAttributes(openId, openAttribs, existingOpenAccessLevel);
                    return;
                }

                // The new parent is the target path without its last part.
                var fromParent = existingProjectItem.Parent;
                var toParent = (IFolderItem)_controller.GetProjectItemByPath(targetNameParts.Take(targetNameParts.Length - 1).ToArray());
                if (toParent == null)
                {
                    retCode = ErrorParentNotFound;
                    return;
                }

                // Only moves that remove the source are done; a request that keeps the source is
                // ErrorInvalid.
                if (!deleteSource)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                var name = targetNameParts.Last();
                var fileItem = existingProjectItem as IFileItem;
                // For files, HandleChangeTempState may handle the move itself, with OnRestored as
                // callback; only when it returns false, or for folders, does the rename or move
                // below run.
                if (fileItem == null || !_controller.HandleChangeTempState(fileItem, name, toParent, OnRestored))
                {
                    // Within the same parent this is a rename and needs only EditAttributes on the
                    // item.
                    if (fromParent == toParent)
                    {
                        if (!_controller.ValidateAccess(existingProjectItem, AccessLevel.EditAttributes))
                        {
                            retCode = ErrorAccessDenied;
                            return;
                        }

                        existingProjectItem.Rename(name);
                    }
                    else
                    {
                        // A move to a temp-file name skips all rights checks; other moves need
                        // Create on both parents, Delete on the item and the controller's move
                        // check.
                        var isTargetTempFile = _tempFileDetector.IsTempFile(targetNameParts.Last());
                        if (!isTargetTempFile)
                        {
                            if (!_controller.ValidateAccess(fromParent, AccessLevel.Create) ||
                                    !_controller.ValidateAccess(toParent, AccessLevel.Create) ||
                                    !_controller.ValidateAccess(existingProjectItem, AccessLevel.Delete) ||
                                    !_controller.ValidateMoveAccess(existingProjectItem, fromParent, toParent))
                            {
                                retCode = ErrorAccessDenied;
                                return;
                            }
                        }

                        existingProjectItem.Move(name, fromParent, toParent);
                    }
                }

                // The source handle keeps its open id and gets fresh attributes with write access.
                FillOpenAttributes(sourceOpenId, openAttribs, AccessLevelWriteData);
            }
            finally
            {
                op.Complete(retCode, targetExists, openAttribs);
            }
        }

        /// <summary>
        /// A file brought back from the delete queue must not be deleted when its current handle
        /// closes, so its open id leaves the delete-on-close set.
        /// </summary>
        private void OnRestored(ProjectFile projectFile)
        {
            long openId, unusedSequenceId;
            if (projectFile.TryGetOpenId(out openId, out unusedSequenceId))
            {
                _deleteOnClose.Remove(openId);
            }
        }

        /// <summary>
        /// Replaces the target item's content with the source item, then swaps which items the two
        /// open ids refer to and queues the source's content for deletion.
        /// </summary>
        public void MoveReplace(MarshallerMoveReplaceOp op)
        {
            long sourceOpenId = op.SourceOpenId();
            long targetOpenId = op.TargetOpenId();
            var deleteSource = op.DeleteSource();

            int retCode = ErrorSuccess;

            try
            {
                var existingProjectItem = _openedFilesMonitor[sourceOpenId];
                if (existingProjectItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                if (!existingProjectItem.DemandMove())
                {
                    retCode = ErrorAccessDenied;
                    return;
                }

                var projectItem = _openedFilesMonitor[targetOpenId];
                if (projectItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                if (!deleteSource)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                // The source must be deletable and the target editable.
                if (!_controller.ValidateAccess(existingProjectItem, AccessLevel.Delete) || !_controller.ValidateAccess(projectItem, AccessLevel.EditFiles))
                {
                    retCode = ErrorAccessDenied;
                    return;
                }

                // After ReplaceWith, the target item stands for the replaced content, and both ids
                // are unregistered before being bound again.
                projectItem.ReplaceWith(existingProjectItem);
                _openedFilesMonitor.RemoveOpenedFile(sourceOpenId);
                _openedFilesMonitor.RemoveOpenedFile(targetOpenId);

                // The target id is bound to an empty placeholder with the same name, so later
                // requests on that handle still find an item.
                var emptyFileItem = new EmptyFileItem(projectItem.Name, null, _settings, _storageDispatcher);
                _openedFilesMonitor.AddOpenedFile(targetOpenId, emptyFileItem);
                // The placeholder takes the target's sequence before the target item takes the
                // source's sequence on the next lines; swapping the order would copy the wrong
                // number.
                emptyFileItem.OpenSequence = projectItem.OpenSequence;

                // The source id now refers to the replaced target item, carrying the source
                // handle's sequence.
                _openedFilesMonitor.AddOpenedFile(sourceOpenId, projectItem);
                projectItem.OpenSequence = existingProjectItem.OpenSequence;

                // The source item's content is deleted at once instead of when its handle closes.
                _deleteQueue.Delete(existingProjectItem, DeleteMode.DeleteContent);
            }
            finally
            {
                op.Complete(retCode);
            }
        }

        /// <summary>
        /// Marks the item deleted in the queue and records the open id, so Close deletes its
        /// content; OnRestored can cancel the pending delete.
        /// </summary>
        private void MarkAsDeleted(long openId, ProjectItem projectItem)
        {
            _deleteQueue.Delete(projectItem, DeleteMode.MarkAsDeleted);
            _deleteOnClose.Add(openId);
        }

        /// <summary>
        /// Replaces an open item with a new empty one of the same type, name and parent, opened for
        /// write under the new create-open id.
        /// </summary>
        public void Replace(MarshallerReplaceOp op)
        {
            var targetOpenId = op.TargetOpenId();
            var newCreateOpenId = op.NewCreateOpenId();

            var openAttribs = new OpenAttribs();
            int retCode = ErrorSuccess;

            try
            {
                var projectItem = _openedFilesMonitor[targetOpenId];
                if (projectItem == null)
                {
                    retCode = ErrorInvalid;
                    return;
                }

                if (!_controller.ValidateAccess(projectItem, AccessLevel.EditFiles))
                {
                    retCode = ErrorAccessDenied;
                    return;
                }

                // Type, parent and name are read before marking the item deleted, so the new item
                // matches the old one.
                int fileType = GetFileType(projectItem);
                var parent = projectItem.Parent;
                string name = projectItem.Name;
                // The old content is removed when the target handle closes, not here.
                MarkAsDeleted(targetOpenId, projectItem);

                // A FileTypeFile item gets a new file, and anything else a new folder.
                ProjectItem item = fileType == FileTypeFile
                    ? _controller.CreateFile(parent, name)
                    : _controller.CreateFolder(parent, name);

                AddOpenProjectItem(newCreateOpenId, item);
                int openAccessLevel = AccessLevelWriteData;

                item.DemandWriteAccess();
                FillOpenAttributes(newCreateOpenId, openAttribs, openAccessLevel);
            }
            finally
            {
                op.Complete(retCode, openAttribs);
            }
        }

        /// <summary>
        /// Gives an open id a new sequence number and fills openAttribs with the id, sequence,
        /// granted level and the item's attributes; the id must already be registered in the
        /// monitor.
        /// </summary>
        private void FillOpenAttributes(long openId, OpenAttribs openAttribs, int pfmAccessLevel)
        {
            var projectItem = _openedFilesMonitor[openId];
            // Pre-increment means the first sequence ever returned is 1, the next 2, and so on;
            // the item records the pair so Close can compare it.
            long openSequence = ++_lastOpenSequence;

            openAttribs.openId = openId;
            openAttribs.openSequence = openSequence;
            openAttribs.accessLevel = pfmAccessLevel;

            projectItem.UpdateOpenSequence(openId, openSequence);
            FillAttributes(projectItem, openAttribs.attribs);
        }

        /// <summary>
        /// Fills attributes from the item; times are turned into local file times and clamped, and
        /// the file size is set only for file items.
        /// </summary>
        private void FillAttributes(ProjectItem projectItem, Attribs attribs)
        {
            attribs.fileType = GetFileType(projectItem);
            attribs.fileFlags = GetFileFlags(projectItem);
            attribs.createTime = GetValidFileTime(projectItem.CreationTime.ToLocalTime());
            attribs.writeTime = GetValidFileTime(projectItem.LastWriteTime.ToLocalTime());
            // Access and change times are not kept separately; both repeat the write time.
            attribs.accessTime = attribs.writeTime;
            attribs.changeTime = attribs.writeTime;
            attribs.extraFlags = GetExtraFlags(projectItem);
            var fileItem = projectItem as IFileItem;
            if (fileItem != null)
            {
                attribs.fileSize = fileItem.Size;
            }
        }

        /// <summary>
        /// Clamps times below MinFileTime up to it, so ToFileTime never throws for early dates.
        /// </summary>
        private long GetValidFileTime(DateTime dateTime)
        {
            if (dateTime < MinFileTime)
            {
                return MinFileTime.ToFileTime();
            }

            return dateTime.ToFileTime();
        }

        /// <summary>
        /// Any item that is not an IFolderItem is reported as a file.
        /// </summary>
        private int GetFileType(ProjectItem projectItem)
        {
            if (projectItem == null)
            {
                return FileTypeNone;
            }

            if (projectItem is IFolderItem)
            {
                return FileTypeFolder;
            }
            return FileTypeFile;
        }

        /// <summary>
        /// Combines hidden and read-only bits, so an item that is both gets 3.
        /// </summary>
        private int GetFileFlags(ProjectItem projectItem)
        {
            int flags = 0;
            if (projectItem.IsHidden)
            {
                flags |= FileFlagHidden;
            }
            if (projectItem.IsReadOnly)
            {
                flags |= FileFlagReadOnly;
            }
            return flags;
        }

        /// <summary>
        /// Only stored items can be flagged deleted; other items get 0.
        /// </summary>
        private int GetExtraFlags(ProjectItem projectItem)
        {
            int flags = 0;
            var storageProjectItem = projectItem as StoredProjectItem;
            if (storageProjectItem != null && storageProjectItem.StorageItem.StateInfo.State == ObjectState.InRecycleBin)
            {
                flags = ExtraFlagDeleted;
            }

            return flags;
        }

        /// <summary>
        /// Reports the total and free space of the volume that holds the cache path; when
        /// GetPathRoot returns null, the op is not completed here.
        /// </summary>
        public void Capacity(MarshallerCapacityOp op)
        {
            var path = Path.GetPathRoot(_cachePath);
            if (path == null)
            {
                return;
            }

            var drive = new DriveInfo(path);

            long totalSize = drive.TotalSize;
            long freeSpace = drive.AvailableFreeSpace;

            op.Complete(ErrorSuccess, totalSize, freeSpace);
        }

        /// <summary>
        /// Control requests are always answered with ErrorInvalid.
        /// </summary>
        public void Control(MarshallerControlOp op)
        {
            op.Complete(ErrorInvalid, 0);
        }

        /// <summary>
        /// Flush requests succeed at once and report -1.
        /// </summary>
        public void FlushMedia(MarshallerFlushMediaOp op)
        {
            op.Complete(ErrorSuccess, -1);
        }

        /// <summary>
        /// Media info is a default MediaInfo plus the drive label.
        /// </summary>
        public void MediaInfo(MarshallerMediaInfoOp op)
        {
            var mediaInfo = new MediaInfo();
            op.Complete(ErrorSuccess, mediaInfo, VirtualDriveLabel.Value);
        }

        /// <summary>
        /// Extended attributes are not stored; reads and writes both report ErrorNotFound with zero
        /// sizes.
        /// </summary>
        public void ReadXattr(MarshallerReadXattrOp op)
        {
            op.Complete(ErrorNotFound, 0, 0);
        }

        public void WriteXattr(MarshallerWriteXattrOp op)
        {
            op.Complete(ErrorNotFound, 0);
        }
    }
}
