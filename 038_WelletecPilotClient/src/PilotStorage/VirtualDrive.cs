/*
 * Serves a Pfm virtual drive from the project item tree. Each marshaller operation arrives at one
 * public method, which reads its arguments, checks access through ValidateAccess, acts on project
 * items, and reports a result code through op.Complete. Handlers that look up an open id do that
 * reporting from a finally block. The opened-files monitor maps the marshaller's open ids to
 * project items, so every call after Open or Move finds its item by id. FillOpenAttributes gives
 * each open or refresh a rising open sequence, and Close compares against it to ignore closes that
 * are out of date. Deleted items stay reachable until Close hides them through the delete queue,
 * and directory listings resume from a saved position for each list id until ListEnd.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Settings;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using static Pfm;

namespace Welletec.Pilot.Client.PilotStorage
{
    /// <summary>
    /// Shared state lives in the fields below and persists between marshaller calls: the sequence
    /// counter, the pending-delete set and the list positions.
    /// </summary>
    class VirtualDrive : IVirtualDrive, Pfm.FormatterDispatch
    {
        /// <summary>
        /// Error codes handed to op.Complete; every handler uses 0 for success.
        /// </summary>
        private const int PfmErrorInvalid = 4;
        private const int PfmErrorAccessDenied = 5;
        private const int PfmErrorNotFound = 8;
        private const int PfmErrorParentNotFound = 9;
        private const int PfmErrorNotEmpty = 13;

        /// <summary>
        /// Access levels are compared by size. desiredAccess &gt;= PfmAccessWrite means a write
        /// request, so PfmAccessDelete (4) alone does not trigger write checks, while &gt;
        /// PfmAccessRead covers both delete (4) and write (5).
        /// </summary>
        private const int PfmAccessRead = 2;
        private const int PfmAccessDelete = 4;
        private const int PfmAccessWrite = 5;

        private const int PfmFileTypeUnknown = 0;
        private const int PfmFileTypeFile = 1;
        private const int PfmFileTypeFolder = 2;

        /// <summary>
        /// Bits combined by GetFileFlags; FlushFile reads back only the hidden bit.
        /// </summary>
        private const int PfmFileFlagReadOnly = 1;
        private const int PfmFileFlagHidden = 2;

        /// <summary>
        /// FlushFile tests this bit to decide whether to return refreshed attributes.
        /// </summary>
        private const int PfmFlushFlagAttributes = 1;

        /// <summary>
        /// Only FillOpenAttributes changes this counter, by pre-incrementing it, so the first
        /// stamped sequence is 1 and every later one is larger.
        /// </summary>
        private long _lastOpenSequence;
        private readonly IProjectItemsController _controller;
        private readonly IDeleteQueue _deleteQueue;
        private readonly IOpenedFilesMonitorController _openedFilesMonitor;
        private readonly IProjectItemStateChangedNotifier _stateChangedNotifier;
        private readonly ITempFileDetector _tempFileDetector;
        private readonly IVirtualDriveListener _virtualDriveListener;
        private readonly IStorageSettings _settings;
        private readonly string _cachePath;
        private readonly IEnumerable<IOpenCloseController> _openCloseControllers;
        private readonly ClientFeatures _clientFeatures;

        /// <summary>
        /// Open ids whose items were marked deleted by Delete or Replace; Close hides the item
        /// through the delete queue and then drops the id.
        /// </summary>
        private readonly HashSet<long> _deleteOnClose = new HashSet<long>();
        /// <summary>
        /// Maps a list id to the number of children already sent for it. A missing entry means
        /// start from 0, and ListEnd removes the entry.
        /// </summary>
        private readonly Dictionary<long, int> _listPositions = new Dictionary<long, int>();

        public VirtualDrive(IProjectItemsController controller, IDeleteQueue deleteQueue, IOpenedFilesMonitorController openedFilesMonitor, 
            IProjectItemStateChangedNotifier stateChangedNotifier, ITempFileDetector tempFileDetector, IVirtualDriveListener virtualDriveListener, 
            IStorageSettings settings, string cachePath, IEnumerable<IOpenCloseController> openCloseControllers, ClientFeatures clientFeatures)
        {
            if (controller == null) { throw new ArgumentNullException("controller"); }
            if (deleteQueue == null) { throw new ArgumentNullException("deleteQueue"); }
            if (openedFilesMonitor == null) { throw new ArgumentNullException("openedFilesMonitor"); }
            if (stateChangedNotifier == null) { throw new ArgumentNullException("stateChangedNotifier"); }
            if (tempFileDetector == null) { throw new ArgumentNullException("tempFileDetector"); }
            if (virtualDriveListener == null) { throw new ArgumentNullException("virtualDriveListener"); }

            _controller = controller;
            _deleteQueue = deleteQueue;
            _openedFilesMonitor = openedFilesMonitor;
            _stateChangedNotifier = stateChangedNotifier;
            _tempFileDetector = tempFileDetector;
            _virtualDriveListener = virtualDriveListener;
            _settings = settings;
            _cachePath = cachePath;
            _openCloseControllers = openCloseControllers;
            _clientFeatures = clientFeatures;
        }

        /// <summary>
        /// Registers the item under the marshaller's open id. Every later operation finds its item
        /// by this id, and FillOpenAttributes reads it back, so registration has to come first.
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
        /// Resolves the path and either opens an existing item or creates a new file or folder.
        /// Existing items are checked for delete and write rights and are granted Write or Read.
        /// New items are refused at the disk root and need Create on the parent unless they are
        /// temp files. A file matching a queued delete is restored and emptied instead of being
        /// created again.
        /// </summary>
        public void Open(MarshallerOpenOp op)
        {
            string[] nameParts = op.NameParts();
            int type = op.CreateFileType();
            long createOpenId = op.NewCreateOpenId();
            long existingOpenId = op.NewExistingOpenId();
            int desiredAccess = op.ExistingAccessLevel();

            int pfmError = 0;
            bool opened = false;
            OpenAttribs openAttribs = new OpenAttribs();

            try
            {
                // The by-id form is tried first, so its marker path is never looked up as an
                // ordinary folder.
                if (HandleOpenByUri(nameParts, existingOpenId, openAttribs))
                {
                    opened = true;
                    return;
                }

                ProjectItem item = _controller.GetProjectItemByPath(nameParts);
                opened = item != null;

                if (opened)
                {
                    // The parent is needed only for the delete check below, which needs Create on
                    // the parent as well as Edit on the item.
                    ProjectItem parentItem = _controller.GetProjectItemByPath(nameParts.Take(nameParts.Length - 1).ToArray());
                    var writeAccess = ValidateAccess(item, AccessLevel.Edit);
                    if (desiredAccess == PfmAccessDelete)
                    {
                        if (item is TempFile == false)
                        {
                            if (!ValidateAccess(parentItem, AccessLevel.Create) || !writeAccess)
                            {
                                // Denials that would otherwise be silent produce a notice only for
                                // non-temp items directly under the root. Long names are cut to 14
                                // characters plus "...", so a 21-character name such as
                                // "QuarterlyReport2.docx" shows as "QuarterlyRepor...".
                                if (IsDiskRoot(parentItem) && !_tempFileDetector.IsTempFile(item.Name))
                                {
                                    _controller.RaiseProjectFilesNotification(Properties.Resources.ProjectFilesWarnigTitle,
                                        string.Format(Properties.Resources.ProjectFilesNoDeleteRootAccessStringFormat, item.Name.Length > 15 ? item.Name.Substring(0, 14) + "..." : item.Name));
                                }

                                pfmError = PfmErrorAccessDenied;
                                return;
                            }
                        }
                    }

                    // A write request on an item without Edit rights fails here. A delete-only
                    // request (4) is below PfmAccessWrite and is not affected.
                    if (desiredAccess >= PfmAccessWrite && !writeAccess)
                    {
                        pfmError = PfmErrorAccessDenied;
                        return;
                    }

                    // Only an item without a handle is registered under existingOpenId. An item
                    // that already has one keeps it, because FillOpenAttributes below is given
                    // item.Handle as the open id.
                    if (item.Handle == 0)
                    {
                        AddOpenProjectItem(existingOpenId, item);
                    }

                    if (desiredAccess >= PfmAccessWrite)
                    {
                        item.DemandWriteAccess();
                    }

                    // The flag is set before raising the notice, so later non-read opens of the
                    // same outdated item stay quiet.
                    if (item.State == ProjectFileState.Outdated && desiredAccess > PfmAccessRead && !item.SuppressOutdatedNotification)
                    {
                        item.SuppressOutdatedNotification = true;
                        _controller.RaiseProjectFilesNotification(Properties.Resources.ProjectFilesWarnigTitle,
                            string.Format(Properties.Resources.OutdatedFileWasOpenedFormatString, item.Name));
                    }

                    // Write is granted whenever the item is editable, even for a read request. For
                    // example, desired 2 on an editable item is reported as 5. A read request on a
                    // non-editable item is downgraded to Read, and write requests on such an item
                    // were already refused above.
                    int grantedAccess = PfmAccessWrite;
                    if (!writeAccess)
                    {
                        grantedAccess = PfmAccessRead;
                    }

                    FillOpenAttributes(item.Handle, openAttribs, grantedAccess);

                    // Open/close controllers hear only about opens at PfmAccessRead or above;
                    // lower levels skip them.
                    if (desiredAccess >= PfmAccessRead)
                    {
                        foreach (var controller in _openCloseControllers)
                        {
                            controller.OnOpened(item);
                        }
                    }
                }
                else
                {
                    // Type Unknown means the caller only wanted an existing item, so a missing
                    // path ends as not found instead of a create.
                    if (type == PfmFileTypeUnknown)
                    {
                        pfmError = PfmErrorNotFound;
                        return;
                    }

                    IFolderItem parentItem = (IFolderItem)_controller.GetProjectItemByPath(nameParts.Take(nameParts.Length - 1).ToArray());
                    if (parentItem == null)
                    {
                        pfmError = PfmErrorParentNotFound;
                        return;
                    }

                    // Temp status comes from the last path part; Any() guards an empty path before
                    // Last() is called.
                    var isTempFile = nameParts.Any() && _tempFileDetector.IsTempFile(nameParts.Last());
                    // Nothing may be created directly in the disk root. The notice is suppressed
                    // for temp names, but the request is still denied.
                    if (parentItem.IsRoot)
                    {
                        if (!isTempFile)
                        {
                            _controller.RaiseProjectFilesNotification(
                                Properties.Resources.ProjectFilesWarnigTitle,
                                Properties.Resources.ProjectFilesNoCreateRootAccessStringFormat);
                        }

                        pfmError = PfmErrorAccessDenied;
                        return;
                    }

                    // Only a temp-named file skips the parent's Create check; a temp-named folder
                    // is still checked. In ECM mode the ECM notice is raised and then the generic
                    // no-access notice as well.
                    if (!(type == PfmFileTypeFile && isTempFile) && !ValidateAccess(parentItem, AccessLevel.Create))
                    {
                        if (_clientFeatures == ClientFeatures.ECM)
                        {
                            _controller.RaiseProjectFilesNotification(Properties.Resources.ProjectFilesWarnigTitle, Properties.Resources.ProjectFilesNoCreateECMAccessString);
                        }
                        pfmError = PfmErrorAccessDenied;
                        _controller.RaiseProjectFilesNotification(Properties.Resources.ProjectFilesWarnigTitle, Properties.Resources.NoAccessToPerformAction);
                        return;
                    }

                    ProjectFile restoredProjectFile;
                    ProjectItem createdItem;
                    // A file previously deleted at the same full path is taken back from the
                    // delete queue, wrapped in the opened-files monitor, truncated and unhidden,
                    // so it behaves like a fresh empty file.
                    if (type == PfmFileTypeFile && _deleteQueue.TryRestoreFile(Path.Combine(parentItem.FullPath, nameParts.Last()), out restoredProjectFile))
                    {
                        _openedFilesMonitor.ReplaceWithWrapper(restoredProjectFile, restoredProjectFile, _stateChangedNotifier, _settings);
                        ClearFile(restoredProjectFile);
                        createdItem = restoredProjectFile;
                    }
                    else
                    {
                        createdItem = type == PfmFileTypeFile ? _controller.CreateFile(parentItem, nameParts.Last()) : _controller.CreateFolder(parentItem, nameParts.Last());
                    }

                    // A newly created item is always opened with write access under createOpenId.
                    int createAccess = PfmAccessWrite;
                    createdItem.DemandWriteAccess();
                    AddOpenProjectItem(createOpenId, createdItem);
                    FillOpenAttributes(createOpenId, openAttribs, createAccess);
                }
            }
            finally
            {
                // opened reports whether an existing item was found, including the by-id case.
                // Creates and every early return report false along with pfmError.
                op.Complete(pfmError, opened, openAttribs, 0, null, 0, null, 0, null);
            }
        }

        /// <summary>
        /// Handles a path of exactly two parts whose first part is the literal marker and whose
        /// second part, without its extension, parses as a Guid, for example ["@.getfilebyid.@",
        /// "&lt;guid&gt;.pdf"]. Any other shape returns false so normal resolution runs. The item
        /// is opened read-only, and an item that already has a handle is reported under that
        /// handle.
        /// </summary>
        private bool HandleOpenByUri(string[] nameParts, long newExistingOpenId, OpenAttribs openAttribs)
        {
            if (nameParts.Length != 2)
            {
                return false;
            }
            
            if (nameParts[0] != "@.getfilebyid.@")
            {
                return false;
            }

            var fileName = nameParts[1];
            Guid id;
            if (!Guid.TryParse(Path.GetFileNameWithoutExtension(fileName), out id))
            {
                return false;
            }
            
            var item = _controller.CreateUriFile(id, fileName);
            if (item.Handle == 0)
            {
                _openedFilesMonitor.AddOpenedFile(newExistingOpenId, item);
            }

            FillOpenAttributes(item.Handle, openAttribs, PfmAccessRead);
            return true;
        }

        /// <summary>
        /// Empties the file and clears its hidden flag. A restored file may have been hidden when
        /// it was queued, so unhiding makes it visible again.
        /// </summary>
        private void ClearFile(ProjectFile projectFile)
        {
            using (Stream stream = projectFile.GetStream())
            {
                stream.SetLength(0);
            }
            projectFile.SetIsHidden(false);
        }

        /// <summary>
        /// Ends one open id. The item is unregistered and the controllers are told of the close
        /// unless the close is stale. If the id was marked deleted, the item is handed to the
        /// delete queue in Hide mode at this point.
        /// </summary>
        public void Close(MarshallerCloseOp op)
        {
            long openId = op.OpenId();
            long openSequence = op.OpenSequence();
            int pfmError = 0;

            try
            {
                ProjectItem projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                // Each refresh of an open stamps a newer sequence. For example, an item opened at
                // sequence 3 and refreshed by Access to 7 ignores a close carrying 3 and stays
                // registered.
                if (projectItem.OpenSequence > openSequence)
                {
                    return;
                }

                RemoveOpenProjectItem(openId);
                foreach (var controller in _openCloseControllers)
                {
                    controller.OnClosed(projectItem);
                }

                // The delete is completed only now, because the item must stay reachable through
                // its open id until the last close.
                if (_deleteOnClose.Contains(openId))
                {
                    _deleteQueue.Delete(projectItem, DeleteMode.Hide);
                    _deleteOnClose.Remove(openId);
                }
            }
            finally
            {
                op.Complete(pfmError);
            }
        }

        /// <summary>
        /// Re-grants an access level on an open id and returns refreshed attributes with a new open
        /// sequence.
        /// </summary>
        public void Access(MarshallerAccessOp op)
        {
            long openId = op.OpenId();
            int grantedAccess = op.AccessLevel();
            OpenAttribs openAttribs = new OpenAttribs();
            int pfmError = 0;

            try
            {
                ProjectItem projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                // The combined flag needs all three of View, Edit and Create, because
                // ValidateAccess tests the item's level with HasFlag.
                if (grantedAccess >= PfmAccessWrite && !ValidateAccess(projectItem, AccessLevel.View | AccessLevel.Edit | AccessLevel.Create))
                {
                    pfmError = PfmErrorAccessDenied;
                    return;
                }

                if (grantedAccess >= PfmAccessWrite)
                {
                    projectItem.DemandWriteAccess();
                }

                FillOpenAttributes(openId, openAttribs, grantedAccess);
            }
            finally
            {
                op.Complete(pfmError, openAttribs, null);
            }
        }

        /// <summary>
        /// Only marks the item deleted. The actual removal waits for Close on the same open id, and
        /// a folder must be empty first.
        /// </summary>
        public void Delete(MarshallerDeleteOp op)
        {
            long openId = op.OpenId();
            int pfmError = 0;

            try
            {
                ProjectItem projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                // Temp files skip both checks. Other items need Edit on themselves and Create on
                // their parent.
                if (!(projectItem is TempFile))
                {
                    if (!ValidateAccess(projectItem, AccessLevel.Edit) || !ValidateAccess(projectItem.Parent, AccessLevel.Create))
                    {
                        pfmError = PfmErrorAccessDenied;
                        return;
                    }
                }

                IFolderItem folderItem = projectItem as IFolderItem;
                if (folderItem != null && !folderItem.IsEmpty)
                {
                    pfmError = PfmErrorNotEmpty;
                    return;
                }

                MarkAsDeleted(openId, projectItem);
            }
            finally
            {
                op.Complete(pfmError);
            }
        }

        /// <summary>
        /// Applies attribute and time changes from the marshaller to the open item; Edit rights are
        /// required.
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
            OpenAttribs openAttribs = new OpenAttribs();
            int pfmError = 0;

            try
            {
                ProjectItem projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                if (!ValidateAccess(projectItem, AccessLevel.Edit))
                {
                    pfmError = PfmErrorAccessDenied;
                    return;
                }

                // fileFlagsInvalid means no flags were sent. Otherwise only the hidden bit is
                // applied and the read-only bit is ignored.
                if (fileFlags != Pfm.fileFlagsInvalid)
                {
                    projectItem.SetIsHidden((fileFlags & PfmFileFlagHidden) != 0);
                }

                // A time of 0 means leave the value unchanged. Nonzero values are Windows
                // FILETIMEs, converted to local time and then to UTC for storage.
                if (createTime != 0)
                {
                    projectItem.SetCreationTime(DateTime.FromFileTime(createTime).ToUniversalTime());
                }

                if (accessTime != 0)
                {
                    projectItem.SetLastAccessTime(DateTime.FromFileTime(accessTime).ToUniversalTime());
                }

                // Change time and write time both set LastWriteTime. When both are sent, writeTime
                // is applied second and wins; for example, change 100 and write 200 store 200.
                if (changeTime != 0)
                {
                    projectItem.SetLastWriteTime(DateTime.FromFileTime(changeTime).ToUniversalTime());
                }

                if (writeTime != 0)
                {
                    projectItem.SetLastWriteTime(DateTime.FromFileTime(writeTime).ToUniversalTime());
                }

                // Attributes are returned only when requested; otherwise the default OpenAttribs
                // goes back.
                if ((flushFlags & PfmFlushFlagAttributes) != 0)
                {
                    FillOpenAttributes(openId, openAttribs, PfmAccessWrite);
                }
            }
            finally
            {
                op.Complete(pfmError, openAttribs, null);
            }
        }

        /// <summary>
        /// Sends a folder's children in batches, resuming from the position saved for listId. A
        /// listing of a non-folder succeeds with nothing added and eof true.
        /// </summary>
        public void List(MarshallerListOp op)
        {
            long openId = op.OpenId();
            long listId = op.ListId();
            int pfmError = 0;
            bool eof = true;
            try
            {
                ProjectItem projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                IFolderItem folderItem = projectItem as IFolderItem;
                if (folderItem != null)
                {
                    // OnListed runs on every batch, not only the first.
                    folderItem.OnListed();
                    int position;
                    // A missing entry leaves position at 0, so a new list id starts at the first
                    // child.
                    _listPositions.TryGetValue(listId, out position);
                    foreach (ProjectItem childItem in folderItem.Children.Skip(position))
                    {
                        Attribs childAttribs = new Attribs();
                        try
                        {
                            // A child whose attributes throw is left out of the listing, and the
                            // position is not advanced for it.
                            FillAttributes(childItem, childAttribs);
                        }
                        catch
                        {
                            continue;
                        }
                        // A false return means the marshaller's buffer is full. The rejected child
                        // is not counted, so the next call retries it. For example, with 5
                        // children and a rejection at the third, position stays 2 and eof = 2 >= 5
                        // is false.
                        if (!op.Add(childAttribs, childItem.Name))
                        {
                            eof = position >= folderItem.Children.Count();
                            return;
                        }

                        // The position is saved after each accepted child, so an early return
                        // still leaves the correct resume point.
                        position++;
                        _listPositions[listId] = position;
                    }
                    return;
                }
            }
            finally
            {
                op.Complete(pfmError, eof);
            }
        }

        /// <summary>
        /// Drops the saved list position once the open id is known. An unknown id fails and keeps
        /// the entry.
        /// </summary>
        public void ListEnd(MarshallerListEndOp op)
        {
            long openId = op.OpenId();
            long listId = op.ListId();
            int pfmError = 0;

            try
            {
                if (!_openedFilesMonitor.ContainsKey(openId))
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                _listPositions.Remove(listId);
            }
            finally
            {
                op.Complete(pfmError);
            }
        }

        /// <summary>
        /// Opens the file stream for this call only, seeks to the offset and makes a single Read
        /// call. bytesRead can be smaller than requestedSize and is 0 at or past the end of the
        /// file.
        /// </summary>
        public void Read(MarshallerReadOp op)
        {
            long openId = op.OpenId();
            long fileOffset = op.FileOffset();
            int requestedSize = op.RequestedSize();
            byte[] data = op.Data();
            int pfmError = 0;
            int bytesRead = 0;

            try
            {
                ProjectItem projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                IFileItem fileItem = projectItem as IFileItem;
                if (fileItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                using (Stream stream = fileItem.GetStream())
                {
                    stream.Seek(fileOffset, SeekOrigin.Begin);
                    bytesRead = stream.Read(data, 0, requestedSize);
                }
            }
            finally
            {
                op.Complete(pfmError, bytesRead);
            }
        }

        /// <summary>
        /// Writes the buffer at the offset after an Edit check. Success reports requestedSize as
        /// written, and the listener's OnWrite runs in the finally block even when the write fails
        /// or is refused.
        /// </summary>
        public void Write(MarshallerWriteOp op)
        {
            long openId = op.OpenId();
            long fileOffset = op.FileOffset();
            byte[] data = op.Data();
            int requestedSize = op.RequestedSize();
            int bytesWritten = 0;
            int pfmError = 0;

            try
            {
                ProjectItem projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                IFileItem fileItem = projectItem as IFileItem;
                if (fileItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                if (!ValidateAccess(projectItem, AccessLevel.Edit))
                {
                    pfmError = PfmErrorAccessDenied;
                    return;
                }

                using (Stream stream = fileItem.GetStream())
                {
                    stream.Seek(fileOffset, SeekOrigin.Begin);
                    stream.Write(data, 0, requestedSize);
                }
                bytesWritten = requestedSize;
            }
            finally
            {
                op.Complete(pfmError, bytesWritten);
                _virtualDriveListener.OnWrite();
            }
        }

        /// <summary>
        /// Truncates or extends the file to fileSize after an Edit check; the listener is notified
        /// in the finally block as for Write.
        /// </summary>
        public void SetSize(MarshallerSetSizeOp op)
        {
            long openId = op.OpenId();
            long fileSize = op.FileSize();
            int pfmError = 0;

            try
            {
                ProjectItem projectItem = _openedFilesMonitor[openId];
                if (projectItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                IFileItem fileItem = projectItem as IFileItem;
                if (fileItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                if (!ValidateAccess(projectItem, AccessLevel.Edit))
                {
                    pfmError = PfmErrorAccessDenied;
                    return;
                }

                using (Stream stream = fileItem.GetStream())
                {
                    stream.SetLength(fileSize);
                }
            }
            finally
            {
                op.Complete(pfmError);
                _virtualDriveListener.OnWrite();
            }
        }

        /// <summary>
        /// True only for a folder item flagged as root; files and null give false.
        /// </summary>
        private bool IsDiskRoot(IItem projectItem)
        {
            var folder = projectItem as IFolderItem;
            return folder != null && folder.IsRoot;
        }

        /// <summary>
        /// Rules in order: the disk root is always refused and temp files always pass. Only stored
        /// items whose data is Loaded get the checks below; any other item passes. Those checks are
        /// the ECM workfolder rule, the lock rule, the access-level flags and the index state, and
        /// any one of them can refuse.
        /// </summary>
        private bool ValidateAccess(IItem projectItem, AccessLevel desiredAccess)
        {
            if (IsDiskRoot(projectItem))
            {
                return false;
            }

            if (projectItem is TempFile)
            {
                return true;
            }

            var storedProjectItem = projectItem as StoredProjectItem;
            if (storedProjectItem != null && storedProjectItem.StorageItem.DataState == DataState.Loaded)
            {
                if (_clientFeatures == ClientFeatures.ECM)
                {
                    // In ECM mode, requests for Create or Edit need the item to sit somewhere
                    // under a Workfolder.
                    if (desiredAccess.HasFlag(AccessLevel.Create) || desiredAccess.HasFlag(AccessLevel.Edit))
                    {
                        if (!IsInWorkfolder(storedProjectItem))
                        {
                            return false;
                        }
                    }
                }

                // A locked item refuses any request that includes Edit, even if its access level
                // allows it.
                if (storedProjectItem.State.HasFlag(ProjectFileState.Locked) && desiredAccess.HasFlag(AccessLevel.Edit))
                {
                    return false;
                }

                // HasFlag needs every requested bit. For example, an item with View|Edit asked for
                // View|Edit|Create is refused.
                if (!storedProjectItem.AccessLevel.HasFlag(desiredAccess))
                {
                    return false;
                }

                if (storedProjectItem.StorageItem.SynchronizationState == SynchronizationState.IndexInvalidated)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Move rule for secrecy: a loaded stored item leaving a secret parent for a non-secret one
        /// needs all four of View, Create, Edit and Agreement. Every other combination passes.
        /// </summary>
        private bool ValidateAccess(IItem oldParent, IItem newParent, IItem projectItem)
        {
            var oldParentItem = oldParent as StoredProjectItem;
            var newParentItem = newParent as StoredProjectItem;
            var item = projectItem as StoredProjectItem;

            if (item != null && item.StorageItem.DataState == DataState.Loaded)
            {
                if (oldParentItem != null && newParentItem != null)
                {
                    if (oldParentItem.StorageItem.SecretInfo.IsSecret)
                    {
                        if (!newParentItem.StorageItem.SecretInfo.IsSecret && !item.AccessLevel.HasFlag(AccessLevel.View | AccessLevel.Create | AccessLevel.Edit | AccessLevel.Agreement))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Walks up the Parent chain until a parent is a Workfolder (true) or the chain reaches
        /// something that is not a ProjectItem, such as null (false).
        /// </summary>
        private static bool IsInWorkfolder(IItem item)
        {
            var pi = item as ProjectItem;
            if (pi == null)
            {
                return false;
            }

            if (pi.Parent is Workfolder)
            {
                return true;
            }

            return IsInWorkfolder(pi.Parent);
        }

        /// <summary>
        /// Renames or moves an open item to a new path, provided the source passes DemandMove. An
        /// existing target other than the source is opened instead and reported through opened. A
        /// missing target parent or a copy request fails. A change between temp and non-temp names
        /// becomes a content copy through HandleChangeTempState.
        /// </summary>
        public void Move(MarshallerMoveOp op)
        {
            long sourceOpenId = op.SourceOpenId();
            string[] targetNameParts = op.TargetNameParts();
            bool deleteSource = op.DeleteSource();
            long newExistingOpenId = op.NewExistingOpenId();
            int desiredAccess = op.ExistingAccessLevel();

            bool opened = false;
            OpenAttribs openAttribs = new OpenAttribs();
            int pfmError = 0;

            try
            {
                ProjectItem sourceItem = _openedFilesMonitor[sourceOpenId];
                if (sourceItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                if (!sourceItem.DemandMove())
                {
                    pfmError = PfmErrorAccessDenied;
                    return;
                }

                ProjectItem targetItem = _controller.GetProjectItemByPath(targetNameParts);
                // When the target path resolves to the source itself, opened stays false and the
                // request goes on as a rename or move.
                opened = targetItem != null && sourceItem != targetItem;

                if (opened)
                {
                    // The write check is made against the source item, not the existing target.
                    if (desiredAccess >= PfmAccessWrite && !ValidateAccess(sourceItem, AccessLevel.View | AccessLevel.Edit | AccessLevel.Create))
                    {
                        pfmError = PfmErrorAccessDenied;
                        return;
                    }

                    AddOpenProjectItem(newExistingOpenId, targetItem);
                    if (desiredAccess >= PfmAccessWrite)
                    {
                        targetItem.DemandWriteAccess();
                    }

                    // The caller's desiredAccess is passed through unchanged as the granted level.
                    FillOpenAttributes(newExistingOpenId, openAttribs, desiredAccess);
                    return;
                }

                IFolderItem oldParent = sourceItem.Parent;
                IFolderItem newParent = (IFolderItem)_controller.GetProjectItemByPath(targetNameParts.Take(targetNameParts.Length - 1).ToArray());

                if (newParent == null)
                {
                    pfmError = PfmErrorParentNotFound;
                    return;
                }

                // Only moves are supported; a copy that keeps the source returns PfmErrorInvalid.
                if (!deleteSource)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                string targetEndName = targetNameParts.Last();
                IFileItem fileItem = sourceItem as IFileItem;
                // Folders, and files whose temp status does not change, go through the normal
                // rename or move below.
                if (fileItem == null || !HandleChangeTempState(fileItem, targetEndName, newParent))
                {
                    // Within the same parent only Edit on the item is needed. Across parents,
                    // Create is needed on both parents along with Edit and the secrecy rule.
                    if (oldParent == newParent)
                    {
                        if (!ValidateAccess(sourceItem, AccessLevel.Edit))
                        {
                            pfmError = PfmErrorAccessDenied;
                            return;
                        }

                        sourceItem.Rename(targetEndName);
                    }
                    else
                    {
                        // A target name the detector treats as temporary skips every access check
                        // for a cross-folder move.
                        if (!_tempFileDetector.IsTempFile(targetNameParts.Last()))
                        {
                            if (!ValidateAccess(oldParent, AccessLevel.Create) || !ValidateAccess(newParent, AccessLevel.Create) || !ValidateAccess(sourceItem, AccessLevel.Edit) || !ValidateAccess(oldParent, newParent, sourceItem))
                            {
                                pfmError = PfmErrorAccessDenied;
                                return;
                            }
                        }
                    
                        sourceItem.Move(targetEndName, oldParent, newParent);
                    }
                }

                // Attributes are returned for sourceOpenId; after a temp-state switch that id
                // points to the new item.
                FillOpenAttributes(sourceOpenId, openAttribs, PfmAccessWrite);
            }
            finally
            {
                op.Complete(pfmError, opened, openAttribs, 0, null, 0, null, 0, null);
            }
        }

        /// <summary>
        /// When a file's name switches between temp and non-temp, the content is copied into a new
        /// or restored file at the target path instead of renaming the item. Its times and hidden
        /// flag are copied too, the old item is hidden through the delete queue, and an open handle
        /// moves to the new item. Returns false with nothing done when the temp status is
        /// unchanged.
        /// </summary>
        private bool HandleChangeTempState(IFileItem fileItem, string targetEndName, IFolderItem newParent)
        {
            var oldIsTempFile = _tempFileDetector.IsTempFile(fileItem.Name);
            var newIsTempFile = _tempFileDetector.IsTempFile(targetEndName);
            if (oldIsTempFile == newIsTempFile)
            {
                return false;
            }

            var newPath = Path.Combine(newParent.FullPath, targetEndName);

            IFileItem targetFileItem;
            ProjectFile restoredProjectFile;
            if (_deleteQueue.TryRestoreFile(newPath, out restoredProjectFile))
            {
                targetFileItem = restoredProjectFile;
            }
            else
            {
                targetFileItem = (IFileItem)_controller.CreateFile(newParent, targetEndName);
            }

            using (Stream src = fileItem.GetStream())
            using (Stream dst = targetFileItem.GetStream())
            {
                // The target is truncated first, so a restored file keeps none of its old bytes
                // past the copied length.
                dst.SetLength(0);
                src.CopyTo(dst);
            }
            targetFileItem.SetIsHidden(fileItem.IsHidden);
            targetFileItem.SetCreationTime(fileItem.CreationTime);
            targetFileItem.SetLastAccessTime(fileItem.LastAccessTime);
            targetFileItem.SetLastWriteTime(fileItem.LastWriteTime);

            _deleteQueue.Delete((ProjectItem)fileItem, DeleteMode.Hide);
            targetFileItem.NotifyItemChanged(NotificationTrigger.FileChanged);

            var wrapped = (ProjectItem)targetFileItem;
            _openedFilesMonitor.ReplaceWithWrapper(wrapped, targetFileItem, _stateChangedNotifier, _settings);
            // If the source is open, the new item takes over its handle, its write demand and its
            // open sequence, and the source's handle is closed. Later operations on that id then
            // reach the new item.
            if (fileItem.Handle != 0)
            {
                _openedFilesMonitor[fileItem.Handle] = wrapped;
                wrapped.OpenHandle(fileItem.Handle);
                if (fileItem.WriteAccessDemanded)
                {
                    wrapped.DemandWriteAccess();
                }

                // Carrying over the sequence keeps a later Close with the original sequence from
                // being treated as stale.
                wrapped.OpenSequence = fileItem.OpenSequence;
                fileItem.CloseHandle();
            }

            return true;
        }

        /// <summary>
        /// Replaces the target's content with the source, for a move that overwrites an open
        /// target. Both need Edit rights and a move must be requested.
        /// </summary>
        public void MoveReplace(MarshallerMoveReplaceOp op)
        {
            long sourceOpenId = op.SourceOpenId();
            long targetOpenId = op.TargetOpenId();
            bool deleteSource = op.DeleteSource();
            int pfmError = 0;

            try
            {
                ProjectItem sourceItem = _openedFilesMonitor[sourceOpenId];
                if (sourceItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                if (!sourceItem.DemandMove())
                {
                    pfmError = PfmErrorAccessDenied;
                    return;
                }

                ProjectItem targetItem = _openedFilesMonitor[targetOpenId];
                if (targetItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                if (!deleteSource)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                if (!ValidateAccess(sourceItem, AccessLevel.Edit) || !ValidateAccess(targetItem, AccessLevel.Edit))
                {
                    pfmError = PfmErrorAccessDenied;
                    return;
                }

                // After the replace, sourceOpenId points at the target item and targetOpenId
                // points at an empty placeholder. Both ids stay valid until their closes.
                targetItem.ReplaceWith(sourceItem);
                _openedFilesMonitor.RemoveOpenedFile(sourceOpenId);
                _openedFilesMonitor.RemoveOpenedFile(targetOpenId);
                _openedFilesMonitor.AddOpenedFile(sourceOpenId, targetItem);
                // The placeholder copies the target's open sequence, so the pending Close for
                // targetOpenId is not treated as stale.
                var emptyFileItem = new EmptyFileItem(targetItem.Name, null, _settings) { OpenSequence = targetItem.OpenSequence };
                _openedFilesMonitor.AddOpenedFile(targetOpenId, emptyFileItem);
                _deleteQueue.Delete(sourceItem, DeleteMode.Hide);
            }
            finally
            {
                op.Complete(pfmError);
            }
        }

        /// <summary>
        /// Marks the item deleted now and records the open id, so Close completes the removal in
        /// Hide mode.
        /// </summary>
        private void MarkAsDeleted(long openId, ProjectItem projectItem)
        {
            _deleteQueue.Delete(projectItem, DeleteMode.MarkAsDeleted);
            _deleteOnClose.Add(openId);
        }

        /// <summary>
        /// Replaces an open item with a fresh empty one of the same type and name in the same
        /// parent. The old item is marked deleted, and the new one is opened with write access
        /// under newCreateOpenId.
        /// </summary>
        public void Replace(MarshallerReplaceOp op)
        {
            long targetOpenId = op.TargetOpenId();
            long newCreateOpenId = op.NewCreateOpenId();
            OpenAttribs openAttribs = new OpenAttribs();
            int pfmError = 0;

            try
            {
                ProjectItem targetItem = _openedFilesMonitor[targetOpenId];
                if (targetItem == null)
                {
                    pfmError = PfmErrorInvalid;
                    return;
                }

                if (!ValidateAccess(targetItem, AccessLevel.Edit))
                {
                    pfmError = PfmErrorAccessDenied;
                    return;
                }

                // Type, parent and name are read before MarkAsDeleted, and the new item is built
                // from them.
                int type = GetFileType(targetItem);
                IFolderItem parent = targetItem.Parent;
                string name = targetItem.Name;
                MarkAsDeleted(targetOpenId, targetItem);
                ProjectItem createdItem = type == PfmFileTypeFile ? _controller.CreateFile(parent, name) : _controller.CreateFolder(parent, name);
                AddOpenProjectItem(newCreateOpenId, createdItem);

                int createAccess = PfmAccessWrite;
                createdItem.DemandWriteAccess();
                FillOpenAttributes(newCreateOpenId, openAttribs, createAccess);
            }
            finally
            {
                op.Complete(pfmError, openAttribs, null);
            }
        }

        /// <summary>
        /// Looks the item up by openId, so the id must already be registered. It stamps a new open
        /// sequence on both the reply and the item, then fills the item's attributes.
        /// </summary>
        private void FillOpenAttributes(long openId, OpenAttribs openAttribs, int pfmAccessLevel)
        {
            ProjectItem projectItem = _openedFilesMonitor[openId];
            openAttribs.openId = openId;
            openAttribs.openSequence = ++_lastOpenSequence;
            projectItem.OpenSequence = openAttribs.openSequence;
            openAttribs.accessLevel = pfmAccessLevel;
            FillAttributes(projectItem, openAttribs.attribs);
        }

        /// <summary>
        /// Times are converted to local time and then to FILETIME. Change time repeats
        /// LastWriteTime, and size is set only for file items.
        /// </summary>
        private void FillAttributes(ProjectItem projectItem, Attribs attribs)
        {
            attribs.fileType = GetFileType(projectItem);
            attribs.fileFlags = GetFileFlags(projectItem);
            attribs.createTime = GetValidFileTime(projectItem.CreationTime.ToLocalTime());
            attribs.accessTime = GetValidFileTime(projectItem.LastAccessTime.ToLocalTime());
            attribs.writeTime = GetValidFileTime(projectItem.LastWriteTime.ToLocalTime());
            attribs.changeTime = GetValidFileTime(projectItem.LastWriteTime.ToLocalTime());
            attribs.extraFlags = GetExtraFlags(projectItem);

            IFileItem fileItem = projectItem as IFileItem;
            if (fileItem != null)
            {
                attribs.fileSize = fileItem.Size;
            }
        }

        /// <summary>
        /// The FILETIME epoch as local time, used as the floor in GetValidFileTime.
        /// </summary>
        private static readonly DateTime MinFileTime = DateTime.FromFileTime(0);

        /// <summary>
        /// DateTime.ToFileTime throws for times before the FILETIME epoch, so earlier values such
        /// as DateTime.MinValue are clamped to the epoch and report 0.
        /// </summary>
        private long GetValidFileTime(DateTime dateTime)
        {
            return dateTime >= MinFileTime ? dateTime.ToFileTime() : MinFileTime.ToFileTime();
        }

        /// <summary>
        /// Null gives Unknown, which Open treats as no-create. Any folder item gives Folder and
        /// everything else gives File.
        /// </summary>
        private int GetFileType(ProjectItem projectItem)
        {
            if (projectItem == null)
            {
                return PfmFileTypeUnknown;
            }

            if (projectItem is IFolderItem)
            {
                return PfmFileTypeFolder;
            }

            return PfmFileTypeFile;
        }

        /// <summary>
        /// Combines the bits, so an item that is both hidden and read-only gives 2 | 1 = 3.
        /// </summary>
        private int GetFileFlags(ProjectItem projectItem)
        {
            int fileFlags = 0;
            if (projectItem.IsHidden)
            {
                fileFlags |= PfmFileFlagHidden;
            }
            if (projectItem.IsReadOnly)
            {
                fileFlags |= PfmFileFlagReadOnly;
            }
            return fileFlags;
        }

        /// <summary>
        /// Only stored items whose storage state is Frozen get a nonzero value; every other item
        /// reports 0.
        /// </summary>
        private int GetExtraFlags(ProjectItem projectItem)
        {
            int extraFlags = 0;
            var storedProjectItem = projectItem as StoredProjectItem;
            if (storedProjectItem != null && storedProjectItem.StorageItem.StateInfo.State == ObjectState.Frozen)
            {
                extraFlags = 4;
            }
            return extraFlags;
        }

        /// <summary>
        /// Reports the total and free space of the volume that holds the cache path, not the size
        /// of the project data.
        /// </summary>
        public void Capacity(MarshallerCapacityOp op)
        {
            var driveLetter = Path.GetPathRoot(_cachePath);
            if (driveLetter != null)
            {
                var driveInfo = new DriveInfo(driveLetter);
                long totalSize = driveInfo.TotalSize;
                long availableFreeSpace = driveInfo.AvailableFreeSpace;
                op.Complete(0, totalSize, availableFreeSpace);
            }
        }

        /// <summary>
        /// No control codes are supported; every request is rejected as invalid.
        /// </summary>
        public void Control(MarshallerControlOp op)
        {
            op.Complete(PfmErrorInvalid, 0);
        }

        public void FlushMedia(MarshallerFlushMediaOp op)
        {
            op.Complete(0, -1);
        }

        /// <summary>
        /// Returns a default MediaInfo together with the drive label from VirtualDriveLabel.
        /// </summary>
        public void MediaInfo(MarshallerMediaInfoOp op)
        {
            MediaInfo mediaInfo = new MediaInfo();
            op.Complete(0, mediaInfo, VirtualDriveLabel.Value);
        }

        /// <summary>
        /// Extended attributes are not stored, so reads and writes both report not found.
        /// </summary>
        public void ReadXattr(MarshallerReadXattrOp op)
        {
            op.Complete(PfmErrorNotFound, 0, 0);
        }

        public void WriteXattr(MarshallerWriteXattrOp op)
        {
            op.Complete(PfmErrorNotFound, 0);
        }
    }
}
