using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;


namespace Welletec.Pilot.Client.ProjectFiles
{
    /// <summary>
    /// Implementation of project files virtual drive
    /// </summary>
    internal class VirtualDrive: IVirtualDrive
    {
        /// <summary>
        /// Every operation below resolves an open id through _openedFilesMonitor. Ids missing from
        /// the monitor return PfmError.invalid, except in FillOpenAttributes, which assumes the id
        /// is present.
        /// </summary>
        private readonly IProjectItemsController _controller;
        /// <summary>
        /// Holds the resume offset for each folder listing, keyed by listId. An entry lives from
        /// the first List call until ListEnd. A missing key reads as 0, so the listing starts from
        /// the first child.
        /// </summary>
        private readonly Dictionary<long, int> _listPositions = new Dictionary<long, int>();

        private readonly OpenedFilesMonitor _openedFilesMonitor;
        /// <summary>
        /// Holds the open ids of items that were marked deleted while still open, mostly folders
        /// and replaced targets. The actual delete waits until Close is called for that id.
        /// </summary>
        private readonly HashSet<long> _deleteOnClose = new HashSet<long>();
        /// <summary>
        /// Counts up by one for each attribute fill. Close compares it against the sequence stamped
        /// on the item, so that a stale close does not drop a newer open.
        /// </summary>
        private long _lastOpenSequence;

        /// <summary>ctor</summary>
        /// <param name="controller">ProjectItems controller</param>
        /// <param name="openedFilesMonitor">monitors the opened files</param>
        public VirtualDrive(IProjectItemsController controller, OpenedFilesMonitor openedFilesMonitor)
        {
            if (controller == null) throw new ArgumentNullException("controller");
            if (openedFilesMonitor == null) throw new ArgumentNullException("openedFilesMonitor");
            _controller = controller;
            _openedFilesMonitor = openedFilesMonitor;
        }

        private void AddOpenProjectItem(long id, ProjectItem item)
        {
            _openedFilesMonitor.AddOpenedFile(id, item);
        }

        private void RemoveOpenProjectItem(long id)
        {
            _openedFilesMonitor.RemoveOpenedFile(id);
        }

        /// <summary>
        /// ищет файл или папку по пути parts. если найден, регистрирует его в списке открытых по идентификатору newOpenId с указанным уровнем доступа accessLevel.
        /// если не найден, то создает папку или файл согласно указанному типу folder/file и регистрирует его в списке открытых по идентификатору newOpenId с уровнем доступа owner.
        /// если не получается, возвращает код ошибки
        /// </summary>
        /// <param name="nameParts">имя файла</param>
        /// <param name="createFileType">требуемый тип файла: folder file none</param>
        /// <param name="createFileFlags">создавать файл с этим флагом</param>
        /// <param name="writeTime">время записи при создании</param>
        /// <param name="newCreateOpenId">новый идентификатор файла присвоенный при создании</param>
        /// <param name="existingAccessLevel">уже существующий уровень доступа для открываемого</param>
        /// <param name="newExistingOpenId">новый идентификатор файла присвоенный при открытии</param>
        /// <param name="existed">item already existed</param>
        /// <param name="openAttribs">аттрибуты открываемого или созданного файла</param>
        /// <param name="parentFileId">Идентификатор родительского файла</param>
        /// <param name="endName">имя файла</param>
        /// <returns>код ошибки</returns>
        public int Open(string[] nameParts, int createFileType, int createFileFlags, long writeTime, long newCreateOpenId,
            int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName)
        {
            // An empty nameParts array resolves to the root. In that case the parent lookup below
            // takes nameParts.Length - 1 = -1 elements, which Take treats as none, so the parent
            // is also the root.
            var openItem = _controller.GetProjectItemByPath(nameParts);
            existed = openItem != null;
            if (existed)
            {
            //открывать существующий
                var parentItem = _controller.GetProjectItemByPath(nameParts.Take(nameParts.Length - 1).ToArray());
                // A delete-level open needs write access on the parent and delete access on the
                // item. The disk root always fails ValidateAccess, so items directly under it
                // cannot be opened for delete.
                if (existingAccessLevel == PfmAccessLevel.delete_)
                    if (!ValidateAccess(parentItem, AccessLevel.ReadWrite, openItem.Name, true)
                        || !ValidateAccess(openItem, AccessLevel.ReadWriteDelete, null, false))
                    {
                        // The warning is raised only for items in the root and is skipped for temp
                        // files. Names longer than 15 characters are cut to 14 characters plus
                        // "...", so a 20-character name shows as 17 characters.
                        if (IsDiskRoot(parentItem) && !TempFile.IsTempFileName(openItem.Name))
                                _controller.RaiseProjectFilesNotification(
                                   LocalizationResources.ProjectFilesWarnigTitle,
                                   string.Format(LocalizationResources.ProjectFilesNoDeleteRootAccessStringFormat, openItem.Name.Length > 15 ? openItem.Name.Substring(0, 14) + "..." : openItem.Name));
                        return PfmError.accessDenied;
                    }
                if (existingAccessLevel == PfmAccessLevel.writeData
                    && !ValidateAccess(openItem, AccessLevel.ReadWriteDelete, null, false))
                    return PfmError.accessDenied;
                // Handle 0 means no open is registered for the item yet. An item that is already
                // open keeps its existing open id, and its attributes are filled through that id
                // rather than newExistingOpenId.
                if (openItem.Handle == 0)
                    AddOpenProjectItem(newExistingOpenId, openItem);
                FillOpenAttributes(openItem.Handle, ref openAttribs);
            }
            else
            {
            //попробовать создать новый файл или папку согласно указанному типу и accessLevel owner провалидировать 
            if (createFileType == PfmFileType.none) return PfmError.notFound;

                var parentItem = _controller.GetProjectItemByPath(nameParts.Take(nameParts.Length - 1).ToArray());
                var parentFolder = parentItem as IFolderItem;
                // A new item can only be created inside a folder, so a missing parent or a file
                // parent gives parentNotFound.
                if (parentFolder == null) return PfmError.parentNotFound;

                // The root always fails this check, so nothing can be created directly under the
                // root. The notification below explains this, except when the name is a temp file
                // name.
                if (!ValidateAccess(parentItem, AccessLevel.ReadWrite, nameParts.Any() ? nameParts[0] : null, false))
                {
                    if (IsDiskRoot(parentItem) && nameParts.Any() && !TempFile.IsTempFileName(nameParts[0]))
                        _controller.RaiseProjectFilesNotification(
                            LocalizationResources.ProjectFilesWarnigTitle,
                            LocalizationResources.ProjectFilesNoCreateRootAccessStringFormat);
                    return PfmError.accessDenied;
                }

                ProjectItem fileItem;
                ProjectFile projectFile;
                // A file that was deleted earlier from this same path is brought back from the
                // restore list instead of being created again. Its content is emptied so that it
                // looks like a new file, while it keeps its identity as the same project item.
                if (createFileType == PfmFileType.file && _controller.AwaitingForRestore.TryRestore(Path.Combine(parentFolder.FullPath, nameParts.Last()), out projectFile))
                {
                    ClearFile(projectFile);
                    fileItem = projectFile;
                }
                else
                    fileItem = (createFileType == PfmFileType.file)
                    ? _controller.CreateFile(parentFolder, nameParts.Last())
                    : _controller.CreateFolder(parentFolder, nameParts.Last());
                
                AddOpenProjectItem(newCreateOpenId, fileItem);

                // FillOpenAttributes reads the item back from the monitor, so the item must be
                // registered with AddOpenProjectItem before this call.
                FillOpenAttributes(newCreateOpenId, ref openAttribs);
            }

            return PfmError.ok;
        }

        private void ClearFile(ProjectFile projectFile)
        {
            using (var stream = projectFile.GetStream())
            {
                stream.SetLength(0);
            }
            // A restored file may have been hidden while it was waiting, so it is made visible
            // again.
            projectFile.SetIsHidden(false);
        }

        /// <summary>
        /// если его нет в списке открытых, возвращает invalid; если sequence больше openSequence, то ничего
        /// иначе убирает идентификатор из списка открытых файлов
        /// и если на нем отложено удаление при закрытии, удаляет файл
        /// вернуть ok
        /// </summary>
        /// <param name="openId">Идентификатор открытого файла.</param>
        /// <param name="openSequence">Порядковый номер открытия файла.</param>
        /// <returns>Код ошибки.</returns>
        public int Close(long openId, long openSequence)
        {
            var openFile = _openedFilesMonitor[openId];
            if (openFile == null) return PfmError.invalid;

            // A newer open of the same item replaced this one and stamped a larger sequence on it.
            // Closing with the older sequence must leave the item registered.
            if (openFile.OpenSequence > openSequence) return PfmError.ok;

            RemoveOpenProjectItem(openId);

            if (_deleteOnClose.Contains(openId))
            {
                // The item is deleted only while its parent is still visible. Either way, the id
                // is removed from the pending set.
                if (openFile.Parent.IsVisible)
                    DeleteProjectItem(openFile);

                _deleteOnClose.Remove(openId);
            }

            return PfmError.ok;
        }

        private void DeleteProjectItem(ProjectItem itemToDelete)
        {
            itemToDelete.Delete();
            // Removes the object 
            itemToDelete.SetParent(null);
        }
        /// <summary>
        /// замещает openAttribs аттрибутами файла и менять уровень пока не требуется
        /// </summary>
        /// <param name="openId">Идентификатор открытия файла.</param>
        /// <param name="accessLevel">Уровень доступа.</param>
        /// <param name="openAttribs">Атрибуты открытых файлов.</param>
        /// <returns>код ошибки</returns>
        public int Access(long openId, int accessLevel, ref PfmOpenAttribs openAttribs)
        {
            if (!_openedFilesMonitor.ContainsKey(openId)) return PfmError.invalid;

            FillOpenAttributes(openId, ref openAttribs);
            return PfmError.ok;
        }

        /// <summary>
        /// файл откладывается для восстановления, папка помечается на удаление при закрытии
        /// </summary>
        /// <param name="openId">Идентификатор открытия файла, который необходимо удалить.</param>
        /// <param name="parentFileId">Идентификатор папки.</param>
        /// <param name="endName">Имя удаляемого файла или папки.</param>
        /// <param name="writeTime">Время записи.</param>
        /// <returns>Код ошибки.</returns>
        public int Delete(long openId, long parentFileId, string endName, long writeTime)
        {
            var toDelete = _openedFilesMonitor[openId];
            if (toDelete == null) return PfmError.invalid;

            // Deleting an item needs write access on the item itself and write access on its
            // parent. Because the root always fails this check, children of the root cannot be
            // deleted.
            if (!ValidateAccess(toDelete, AccessLevel.Write, null, false)
                || !ValidateAccess(toDelete.Parent, AccessLevel.ReadWrite, null, false))
            {                
                return PfmError.accessDenied;
            }

            var folderToDelete = toDelete as IFolderItem;
            // A folder can only be deleted when it is empty, which matches the usual file system
            // rule.
            if (folderToDelete != null && !folderToDelete.IsEmpty)
                return PfmError.notEmpty;

            var file = toDelete as ProjectFile;
            // A file is not removed at once. It is parked under its full path so that a later Open
            // or a temp-name move to the same path can restore it. Folders wait until Close.
            if (file != null)
                _controller.AwaitingForRestore.Add(file.FullPath, file);
            else
                MarkAsDeleted(openId, toDelete);
            return PfmError.ok;

        }

        /// <summary>
        /// Обновляет флаги и времена файла.
        /// </summary>
        /// <param name="openId">Идентификатор открытия файла.</param>
        /// <param name="flushFlags">Флаги очистки.</param>
        /// <param name="fileFlags">Флаги файла.</param>
        /// <param name="color">Цвет.</param>
        /// <param name="createTime">Время создания.</param>
        /// <param name="accessTime">Время доступа.</param>
        /// <param name="writeTime">Время записи.</param>
        /// <param name="changeTime">Время изменения.</param>
        /// <param name="openAttribs">Атрибуты открытых файлов.</param>
        /// <returns>код ошибки</returns>
        public int FlushFile(long openId, int flushFlags, int fileFlags, int color, long createTime, long accessTime,
            long writeTime, long changeTime, ref PfmOpenAttribs openAttribs)
        {
            var file = _openedFilesMonitor[openId];
            if (file == null) return PfmError.invalid;

            if (!ValidateAccess(file, AccessLevel.Write, null, false))
                return PfmError.accessDenied;

            if (fileFlags != PfmFileFlag.invalid)
                file.SetIsHidden((fileFlags & PfmFileFlag.hidden) != 0);

            if (createTime != PfmTime.invalid)
                file.SetCreationTime(DateTime.FromFileTime(createTime).ToUniversalTime());

            if (accessTime != PfmTime.invalid)
                file.SetLastAccessTime(DateTime.FromFileTime(accessTime).ToUniversalTime());
            
            // Change time and write time both map to LastWriteTime. When both are given, writeTime
            // is applied second and wins.
            if (changeTime != PfmTime.invalid)
                file.SetLastWriteTime(DateTime.FromFileTime(changeTime).ToUniversalTime());

            if (writeTime != PfmTime.invalid)
                file.SetLastWriteTime(DateTime.FromFileTime(writeTime).ToUniversalTime());

            if ((flushFlags & PfmFlushFlag.open) != 0)
                FillOpenAttributes(openId, ref openAttribs);
            return PfmError.ok;
        }

        /// <summary>
        /// Перечисляет дочерние объекты папки, продолжая с сохранённой позиции.
        /// </summary>
        /// <param name="openId">Идентификатор открытия папки.</param>
        /// <param name="listId">Идентификатор папки в списке дочерних объектов.</param>
        /// <param name="listResult">Результат извлечения папки из списка дочерних объектов.</param>
        /// <returns>Код ошибки.</returns>
        public int List(long openId, long listId, PfmMarshallerListResult listResult)
        {
            var folder = _openedFilesMonitor[openId];
            if (folder == null)
                return PfmError.invalid;

            var folderItem = folder as IFolderItem;
            if (folderItem != null)
            {
                int position;
                _listPositions.TryGetValue(listId, out position);
                // Resumes after the children that were already returned. For example, if position
                // is 3, the first three children are skipped. The position moves forward even when
                // a child throws, so a failing child is never retried.
                foreach (var child in folderItem.Children.Skip(position))
                {
                    try
                    {
                        var attribs = new PfmAttribs();
                        FillAttributes(child, ref attribs);
                        bool added;
                        listResult.Add(ref attribs, child.Name, out added);
                        // The buffer is full. The position is stepped back here so that finally
                        // leaves it on this child, and the next call starts with it again.
                        if (!added)
                        {
                            position--;
                            return PfmError.ok;
                        }
                    }
                    catch 
                    {
                        // Item could be removed during the iteration
                    }
                    finally
                    {
                        _listPositions[listId] = ++position;
                    }
                }
            }

            // Reached when the item is not a folder or when all children have been listed. It
            // tells the caller that the listing is finished.
            listResult.NoMore();
            return PfmError.ok;
        }

        /// <summary>
        /// Закрывает список дочерних объектов папки.
        /// </summary>
        /// <param name="openId">Идентификатор открытия папки.</param>
        /// <param name="listId">Идентификатор открытия папки в списке дочерних объектов.</param>
        /// <returns>Код ошибки.</returns>
        public int ListEnd(long openId, long listId)
        {
            if (!_openedFilesMonitor.ContainsKey(openId))
                return PfmError.invalid;

            _listPositions.Remove(listId);
            return PfmError.ok;
        }

        /// <summary>
        /// Читает файл.
        /// </summary>
        /// <param name="openId">Идентификатор открытия файла.</param>
        /// <param name="fileOffset">Смещение в файле.</param>
        /// <param name="requestedSize">Размер данных.</param>
        /// <param name="data">Прочитанные данные.</param>
        /// <param name="outActualSize">Фактически прочитанный размер.</param>
        /// <returns>Код ошибки.</returns>
        public int Read(long openId, long fileOffset, ref byte[] data, int requestedSize, ref int outActualSize)
        {
            var projectItem = _openedFilesMonitor[openId];
            if (projectItem == null)
                return PfmError.invalid;

            var file = projectItem as IFileItem;
            if (file == null)
                return PfmError.invalid;

            // The buffer is always allocated at requestedSize. outActualSize reports how many
            // bytes were actually read, which is less than requestedSize near the end of the file.
            data = new byte[requestedSize];
            using (var stream = file.GetStream())
            {
                stream.Seek(fileOffset, SeekOrigin.Begin);
                outActualSize = stream.Read(data, 0, data.Length);
            } 
            return PfmError.ok;
        }

        /// <summary>
        /// Записывает файл
        /// </summary>
        /// <param name="openId">Идентификатор открытия файла.</param>
        /// <param name="fileOffset">Смещение в файле.</param>
        /// <param name="data">Записываемые данные</param>
        /// <param name="requestedSize">Размер данных.</param>        
        /// <param name="outActualSize">Фактически записанный размер.</param>
        /// <returns>Код ошибки.</returns>
        public int Write(long openId, long fileOffset, byte[] data, int requestedSize, ref int outActualSize)
        {
            var projectItem = _openedFilesMonitor[openId];
            if (projectItem == null)
                return PfmError.invalid;

            var file = projectItem as IFileItem;
            if (file == null)
                return PfmError.invalid;

            if (!ValidateAccess(projectItem, AccessLevel.Write, null, false))
                return PfmError.accessDenied;

            using (var stream = file.GetStream())
            {
                stream.Seek(fileOffset, SeekOrigin.Begin);
                stream.Write(data, 0, requestedSize);
            }

            // Reports the full requested size as written, because Stream.Write either writes all
            // bytes or throws.
            outActualSize = requestedSize;
            
            return PfmError.ok;
        }

        /// <summary>
        /// Устанавливает размер файла.
        /// </summary>
        /// <param name="openId">Идентификатор открытия файла.</param>
        /// <param name="fileSize">Размер файла.</param>
        /// <returns>Код ошибки.</returns>
        public int SetSize(long openId,  long fileSize)
        {
            var item = _openedFilesMonitor[openId];
            if (item == null)
                return PfmError.invalid;

            var file = item as IFileItem;
            if (file == null)
                return PfmError.invalid;

            if (!ValidateAccess(item, AccessLevel.Write, null, false))
                return PfmError.accessDenied;

            using (var stream = file.GetStream())
            {
                stream.SetLength(fileSize);
            }

            return PfmError.ok;
        }

        private bool IsDiskRoot(IItem projectItem)
        {
            var parentFolder = projectItem as IFolderItem;
            return parentFolder != null && parentFolder.IsRoot;
        }

        private bool ValidateAccess(IItem projectItem, AccessLevel desiredAccess, string itemName = null, bool isToDelete = false)
        {
            // The root is never writable through this check, whatever access level was asked for.
            // Items that are not stored, and stored items whose data is not loaded, pass.
            if (IsDiskRoot(projectItem))
                return false;

            var storage = projectItem as StoredProjectItem;
            if (storage != null)
                if(storage.StorageItem.DataState == DataState.Loaded)
                {
                    if (!storage.AccessLevel.HasFlag(desiredAccess))
                        return false;

                    // An item that is in a synchronization conflict is refused for every access
                    // level until the conflict is resolved.
                    if (storage.StorageItem.SynchronizationState == SynchronizationState.Conflict)
                        return false;
                }

            return true;
        }


        /// <summary>
        /// при перемещении replace не используется
        /// Переносит файл.
        /// </summary>
        /// <param name="sourceOpenId">Идентификатор открытия исходного файла.</param>
        /// <param name="sourceParentFileId">Идентификатор родительского объекта исходного файла.</param>
        /// <param name="sourceEndName">Имя исходного файла.</param>
        /// <param name="targetNameParts">Путь целевого файла.</param>
        /// <param name="deleteSource">Признак того, что следует удалить исходный файл.</param>
        /// <param name="writeTime">Время записи для целевого файла.</param>
        /// <param name="existingAccessLevel">Уровень доступа к существующему файлу.</param>
        /// <param name="newExistingOpenId">Идентификатор открытия файла, если будет найден целевой файл.</param>
        /// <param name="existed">Целевой файл существует.</param>
        /// <param name="openAttribs">Атрибуты самого файла.</param>
        /// <param name="parentFileId">идентификатор родительской папки</param>
        /// <param name="endName">краняя часть пути контрольный возврат</param>
        /// <returns>Код ошибки.</returns>
        public int Move(long sourceOpenId, long sourceParentFileId, string sourceEndName, string[] targetNameParts, bool deleteSource,
            long writeTime, int existingAccessLevel, long newExistingOpenId, ref bool existed,
            ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName)
        {
            var source = _openedFilesMonitor[sourceOpenId];
            if (source == null)
                return PfmError.invalid;

            var target = _controller.GetProjectItemByPath(targetNameParts);
            // When the target path resolves to the source itself, as in a case-only rename, it is
            // treated as not existing so that the rename goes ahead.
            existed = target != null && !ReferenceEquals(source, target);
            if (existed)
            {               
                // The target already exists, so it is only opened and reported. No move happens
                // here, and the caller decides what to do next.
                AddOpenProjectItem(newExistingOpenId, target);
                FillOpenAttributes(newExistingOpenId, ref openAttribs);
            }
            else
            {
                // если целевого нет но файл существует - перемещать на незанятый путь
                // если недостаточно прав - accessDenied
                var oldParent = source.Parent;
                var newParent = _controller.GetProjectItemByPath(targetNameParts.Take(targetNameParts.Length - 1).ToArray()) as IFolderItem;
                if (newParent == null)
                    return PfmError.parentNotFound;

                // Copying, where the source is kept, is not supported.
                if (!deleteSource)
                    return PfmError.invalid;

                if (!ValidateAccess(oldParent, AccessLevel.ReadWrite, null, false)
                    || !ValidateAccess(newParent, AccessLevel.ReadWrite, null, false)
                    || !ValidateAccess(source, AccessLevel.Write, null, false))
                {
                    return PfmError.accessDenied;
                }

                var newName = targetNameParts.Last();

                var fileItem = source as IFileItem;
                // Moving a file between a temp name and a regular name becomes a copy into a new
                // item, done by HandleChangeTempState. All other moves rename the item or move it
                // in place.
                if (fileItem == null || !HandleChangeTempState(fileItem, newName, newParent))
                { 
                    if (ReferenceEquals(oldParent, newParent))
                        source.Rename(newName);
                    else
                        source.Move(newName, oldParent, newParent);
                }
                FillOpenAttributes(sourceOpenId, ref openAttribs);
            }
            return PfmError.ok;
        }

        private bool HandleChangeTempState(IFileItem fileItem, string targetEndName, IFolderItem newParent)
        {
            var oldIsTempFile = TempFile.IsTempFileName(fileItem.Name);
            var newIsTempFile = TempFile.IsTempFileName(targetEndName);
            // Returns false when the temp state does not change, so that the caller performs a
            // plain rename or move.
            if (oldIsTempFile == newIsTempFile)
                return false;

            var newFileName = Path.Combine(newParent.FullPath, targetEndName);
            IFileItem newFile;

            ProjectFile projectFile;
            // A previously deleted file at the target path is reused, so its identity is kept.
            // Otherwise a new file is created.
            if (_controller.AwaitingForRestore.TryRestore(newFileName, out projectFile))
            {
                newFile = projectFile;
            }
            else
                newFile = (IFileItem)_controller.CreateFile(newParent, targetEndName);

            using (var srcStream = fileItem.GetStream())
            {
                using (var dstStream = newFile.GetStream())
                {
                    // The target is truncated first, so that a restored file with longer old
                    // content does not keep a leftover tail.
                    dstStream.SetLength(0);
                    srcStream.CopyTo(dstStream);
                }
            }

            newFile.SetIsHidden(fileItem.IsHidden);
            newFile.SetCreationTime(fileItem.CreationTime);
            newFile.SetLastAccessTime(fileItem.LastAccessTime);
            newFile.SetLastWriteTime(fileItem.LastWriteTime);
            // A regular file that becomes a temp file is parked for restore, so it can come back
            // if the temp file is later renamed to this path. A temp source is deleted outright.
            if (!oldIsTempFile)
                _controller.AwaitingForRestore.Add(fileItem.FullPath, (ProjectFile)fileItem);
            else
                DeleteProjectItem((ProjectItem)fileItem);

            newFile.NotifyItemChanged();
                
            // An open handle on the old file is moved to the new item, so that later calls made
            // with the same open id reach the copy.
            if (fileItem.Handle != 0)
            {
                _openedFilesMonitor[fileItem.Handle] = (ProjectItem)newFile;
                newFile.OpenHandle(fileItem.Handle);
                fileItem.CloseHandle();
            }
            return true;
        }

        /// <summary>
        /// Переносит файл в файл с заменой (targetOpenId).
        /// </summary>
        /// <param name="sourceOpenId">Идентификатор открытия исходного файла.</param>
        /// <param name="sourceParentFileId">Идентификатор родительского объекта исходного файла.</param>
        /// <param name="sourceEndName">Имя исходного файла.</param>
        /// <param name="targetOpenId">Идентификатор открытия целевого файла.</param>
        /// <param name="targetParentFileId">Идентификатор родительского объекта целевого файла.</param>
        /// <param name="targetEndName">Имя целевого файла.</param>
        /// <param name="deleteSource">Признак того, что следует удалить исходный файл.</param>
        /// <param name="writeTime">Время записи для целевого файла.</param>
        /// <returns>Код ошибки.</returns>
        public int MoveReplace(long sourceOpenId, long sourceParentFileId, string sourceEndName, long targetOpenId, long targetParentFileId, string targetEndName,
            bool deleteSource, long writeTime)
        {
            var source = _openedFilesMonitor[sourceOpenId];
            if (source == null)
                return PfmError.invalid;

            var target = _openedFilesMonitor[targetOpenId];
            if (target == null)
                return PfmError.invalid;
            
            if (!deleteSource)
                return PfmError.invalid;

            if (!ValidateAccess(source, AccessLevel.Write, null, false)
                || !ValidateAccess(target, AccessLevel.Write, null, false))
                return PfmError.accessDenied;

            // Only files go into the restore list. Any other source is hidden and deleted when its
            // open closes.
            target.ReplaceWith(source);

            var file = source as ProjectFile;
            if (file != null)
                _controller.AwaitingForRestore.Add(file.FullPath, file);
            else
                MarkAsDeleted(sourceOpenId, source);
            return PfmError.ok;
        }

        private void MarkAsDeleted(long openId, ProjectItem projectItem)
        {
            // The item is hidden at once, but it is removed only when Close is called for this
            // open id.
            projectItem.SetHideFlag(HideFlags.MarkedAsDeleted, true);
            _deleteOnClose.Add(openId);
        }

        /// <summary>
        /// Помечает целевой объект на удаление при закрытии и создаёт на его месте новый пустой файл или папку с тем же именем.
        /// </summary>
        /// <param name="targetOpenId">Идентификатор открытия целевого файла.</param>
        /// <param name="targetParentFileId">Идентификатор родительского объекта целевого файла.</param>
        /// <param name="targetEndName">Имя целевого файла.</param>
        /// <param name="createFileFlags">Флаг создания файла.</param>
        /// <param name="writeTime">Время записи для целевого файла.</param>
        /// <param name="newCreateOpenId">идентификатор вновь создаваемого открываемого файла для будущего содержимого.</param>
        /// <param name="openAttribs">Атрибуты открытия.</param>
        /// <returns>Код ошибки.</returns>
        public int Replace(long targetOpenId, long targetParentFileId, string targetEndName, int createFileFlags,
            long writeTime, long newCreateOpenId, ref PfmOpenAttribs openAttribs)
        {
            var target = _openedFilesMonitor[targetOpenId];
            if (target == null)
                return PfmError.invalid;

            if (!ValidateAccess(target, AccessLevel.Write, null, false))
                return PfmError.accessDenied;

            var targetType = GetFileType(target);
            var parent = target.Parent;
            var name = target.Name;
            // The old target stays open under targetOpenId and is deleted when that id closes. The
            // new empty item of the same type and name is created at the same time.
            MarkAsDeleted(targetOpenId, target);

            var newFile = (targetType == PfmFileType.file)
                ? _controller.CreateFile(parent, name)
                : _controller.CreateFolder(parent, name);

            AddOpenProjectItem(newCreateOpenId, newFile);

            FillOpenAttributes(newCreateOpenId, ref openAttribs);

            return PfmError.ok;
        }

        private void FillOpenAttributes(long openId, ref PfmOpenAttribs openAttribs)
        {
            var projectItem = _openedFilesMonitor[openId];
            openAttribs.openId = openId;
            // Every fill stamps a new sequence. Close compares against this value, so only the
            // latest open can actually close the item.
            openAttribs.openSequence = ++_lastOpenSequence;
            projectItem.OpenSequence = openAttribs.openSequence;
            // The reported access level is always owner. Write and delete rules are enforced per
            // call by ValidateAccess instead.
            openAttribs.accessLevel = PfmAccessLevel.owner;
            FillAttributes(projectItem, ref openAttribs.attribs);
        }

        private void FillAttributes(ProjectItem projectItem, ref PfmAttribs attribs)
        {
            attribs.fileType = GetFileType(projectItem);
            attribs.fileFlags = GetFileFlags(projectItem);
            attribs.createTime = GetValidFileTime(projectItem.CreationTime.ToLocalTime());
            attribs.accessTime = GetValidFileTime(projectItem.LastAccessTime.ToLocalTime());
            attribs.writeTime = GetValidFileTime(projectItem.LastWriteTime.ToLocalTime());
            attribs.changeTime = GetValidFileTime(projectItem.LastWriteTime.ToLocalTime());

            var fileItem = projectItem as IFileItem;
            if (fileItem != null)
                attribs.fileSize = fileItem.Size;
        }

        private static readonly DateTime MinFileTime = DateTime.FromFileTime(0);

        private long GetValidFileTime(DateTime dateTime)
        {
            // Times earlier than file time 0 are clamped to it, because DateTime.ToFileTime throws
            // for dates before that point.
            return dateTime < MinFileTime ? MinFileTime.ToFileTime() : dateTime.ToFileTime();
        }

        private int GetFileType(ProjectItem projectItem)
        {
            if (projectItem == null)
                return PfmFileType.none;

            if (projectItem is IFolderItem)
                return PfmFileType.folder;

            return PfmFileType.file;

        }

        private int GetFileFlags(ProjectItem projectItem)
        {
            var res = 0;

            if (projectItem.IsHidden) res |= PfmFileFlag.hidden;
            if (IsAccessReadOnly(projectItem)) res |= PfmFileFlag.readOnly;

            return res;
        }

        private bool IsAccessReadOnly(ProjectItem projectItem)
        {
            var storage = projectItem as StoredProjectItem;
            if (storage == null)
                return false;

            if (storage.StorageItem.DataState != DataState.Loaded)
                return false;

            // The read-only flag is only a display hint. It mirrors the per-item checks in
            // ValidateAccess but never affects whether an operation is allowed.
            if (!storage.AccessLevel.HasFlag(AccessLevel.Write))
                return true;

            if (storage.StorageItem.SynchronizationState == SynchronizationState.Conflict)
                return true;

            if (storage.StorageItem.Parent != null)
            {
                if (!storage.AccessLevel.HasFlag(AccessLevel.ReadWrite))
                    return true;

                if (storage.StorageItem.SynchronizationState == SynchronizationState.Conflict)
                    return true;
            }

            return false;

        }

        /// <summary>
        /// Предоставляет информацию об общем и свободном объёме файловой системы.
        /// </summary>
        /// <param name="totalCapacity">Общий объём.</param>
        /// <param name="availableCapacity">Доступный объём.</param>
        /// <returns>Код ошибки.</returns>
        public int Capacity(ref long totalCapacity, ref long availableCapacity)
        {
            // Reports the size and free space of the local system drive, because the virtual disk
            // has no capacity of its own.
            var driveInfo = new DriveInfo(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)));
            totalCapacity = driveInfo.TotalSize;
            availableCapacity = driveInfo.AvailableFreeSpace;

            return PfmError.ok;
        }

        /// <summary>
        /// управляющие запросы не поддерживаются
        /// </summary>
        /// <param name="openId">Идентификатор открытия файла.</param>
        /// <param name="accessLevel">Уровень доступа.</param>
        /// <param name="controlCode">Код управления.</param>
        /// <param name="input">Входные данные.</param>
        /// <param name="output">Выходные данные.</param>
        /// <param name="outputSize">Размер вывода.</param>
        /// <returns>Код ошибки.</returns>
        public int Control(long openId, int accessLevel, int controlCode, byte[] input, ref byte[] output, ref int outputSize)
        {
            return PfmError.invalid;
        }

        /// <summary>
        /// Защищает записываемую на носитель информацию, чтобы в случае снятия носителя до окончания записи при его восстановлении контроллер сбросил незавершённые файловые операции.
        /// </summary>
        /// <param name="mediaClean">Индикатор Чистый.</param>
        /// <returns>Код ошибки.</returns>
        public int FlushMedia(ref bool mediaClean)
        {
            // Nothing is cached here, so the media is always reported as clean.
            mediaClean = true;

            return PfmError.ok;
        }

        /// <summary>
        /// Сообщает метку носителя.
        /// </summary>
        /// <param name="openId">Идентификатор открытия файла.</param>
        /// <param name="mediaInfo">Информация о Медиа.</param>
        /// <param name="mediaLabel">Метка Медиа.</param>
        /// <returns>Код ошибки.</returns>
        public int MediaInfo(long openId, ref PfmMediaInfo mediaInfo, ref string mediaLabel)
        {            
            mediaLabel = VirtualDriveLabel.Value;

            return PfmError.ok;                
        }
    }
}
