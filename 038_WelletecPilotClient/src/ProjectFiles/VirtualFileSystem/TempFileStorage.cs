/*
 * Keeps temp files created in project folders on local disk, separate from the repository, each as
 * a content file plus an empty companion file under "attr" whose Hidden attribute records whether
 * the temp file is hidden. Paths are built from the parent's StorageItem.Id, the file's desired
 * name and its guid, so rename and move must move both files together. Every operation except
 * GetTempFiles needs the parent to be a ProjectFolder and throws InvalidOperationException
 * otherwise; GetTempFiles returns an empty array instead. Files found without the ".~tmp"
 * extension are renamed into the current layout when enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.Settings;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    // файлы временно хранятся так: {Pilot}\TempFiles\{parentId}\{fileName}.{guid}.~tmp
    // и их атрибуты так: {Pilot}\TempFiles\{parentId}\attr\{fileName}.{guid}.~tmp
    class TempFileStorage : ITempFileStorage
    {
        /// <summary>
        /// Appended after the guid; GetTempFiles strips it before splitting the name from the guid.
        /// </summary>
        private const string TEMP_FILE_EXTENSION = ".~tmp";

        private readonly string _rootFolder;
        /// <summary>
        /// These three are passed into each TempFile this storage builds.
        /// </summary>
        private readonly IProjectItemStateChangedNotifier _itemStateChangedNotifier;
        private readonly IStorageSettings _settings;
        private readonly IContextThreadDispatcher _storageDispatcher;

        public TempFileStorage(string rootFolder, IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings, IContextThreadDispatcher storageDispatcher)
        {
            _rootFolder = rootFolder;
            _itemStateChangedNotifier = itemStateChangedNotifier;
            _settings = settings;
            _storageDispatcher = storageDispatcher;
        }

        /// <summary>
        /// A fresh guid per file keeps two temp files with the same name on distinct paths; both
        /// files start empty and the new item is added to the parent with notification.
        /// </summary>
        public TempFile Create(string name, IFolderItem parentItem)
        {
            var parent = parentItem as ProjectFolder;
            if (parent == null)
            {
                throw new InvalidOperationException();
            }

            var id = Guid.NewGuid();
            string filePath = GetFilePath(parent.StorageItem.Id, name, id);
            CreateIfNotExists(filePath);

            string attrFilePath = GetAttrFilePath(parent.StorageItem.Id, name, id);
            CreateIfNotExists(attrFilePath);

            var tempFile = new TempFile(filePath, name, id, this, _itemStateChangedNotifier, _settings, _storageDispatcher);
            tempFile.Parent = parent;
            parent.AddChild(tempFile, NotificationMode.Notify);
            return tempFile;
        }

        public void Delete(TempFile tempFile, IFolderItem parentItem)
        {
            var parent = parentItem as ProjectFolder;
            if (parent == null)
            {
                throw new InvalidOperationException();
            }

            // Paths use GetDesiredName, so the name must still match the files on disk; attributes
            // are reset to Normal before the attr file is deleted.
            string attrFilePath = GetAttrFilePath(parent.StorageItem.Id, tempFile.GetDesiredName(), tempFile.Id);
            File.SetAttributes(attrFilePath, FileAttributes.Normal);
            File.Delete(attrFilePath);

            string filePath = GetFilePath(parent.StorageItem.Id, tempFile.GetDesiredName(), tempFile.Id);
            File.Delete(filePath);
        }

        public string Move(TempFile tempFile, string newTitle, IFolderItem oldParentItem, IFolderItem newParentItem)
        {
            var oldParent = oldParentItem as ProjectFolder;
            var newParent = newParentItem as ProjectFolder;
            if (oldParent == null || newParent == null)
            {
                throw new InvalidOperationException();
            }

            string filePath = GetFilePath(oldParent.StorageItem.Id, tempFile.GetDesiredName(), tempFile.Id);
            string newFilePath = GetFilePath(newParent.StorageItem.Id, newTitle, tempFile.Id);
            string attrFilePath = GetAttrFilePath(oldParent.StorageItem.Id, tempFile.GetDesiredName(), tempFile.Id);
            string newAttrFilePath = GetAttrFilePath(newParent.StorageItem.Id, newTitle, tempFile.Id);

            // The target parent may never have held temp files, so its folder and attr folder are
            // created first; content is moved before attributes.
            Directory.CreateDirectory(Path.GetDirectoryName(newFilePath));
            Directory.CreateDirectory(Path.GetDirectoryName(newAttrFilePath));
            File.Move(filePath, newFilePath);
            File.Move(attrFilePath, newAttrFilePath);
            return newFilePath;
        }

        public string Rename(TempFile tempFile, string newTitle)
        {
            var projectFolder = tempFile.Parent as ProjectFolder;
            if (projectFolder == null)
            {
                throw new InvalidOperationException();
            }

            string filePath = GetFilePath(projectFolder.StorageItem.Id, tempFile.GetDesiredName(), tempFile.Id);
            string newFilePath = GetFilePath(projectFolder.StorageItem.Id, newTitle, tempFile.Id);
            string attrFilePath = GetAttrFilePath(projectFolder.StorageItem.Id, tempFile.GetDesiredName(), tempFile.Id);
            string newAttrFilePath = GetAttrFilePath(projectFolder.StorageItem.Id, newTitle, tempFile.Id);

            // Same parent folder, so no directory creation is needed.
            File.Move(filePath, newFilePath);
            File.Move(attrFilePath, newAttrFilePath);
            return newFilePath;
        }

        public bool GetIsHidden(TempFile tempFile)
        {
            var projectFolder = tempFile.Parent as ProjectFolder;
            if (projectFolder == null)
            {
                throw new InvalidOperationException();
            }

            string attrFilePath = GetAttrFilePath(projectFolder.StorageItem.Id, tempFile.GetDesiredName(), tempFile.Id);
            // A missing attr file reads as not hidden.
            return File.Exists(attrFilePath) && File.GetAttributes(attrFilePath).HasFlag(FileAttributes.Hidden);
        }


        public void SetIsHidden(TempFile tempFile, bool isHidden)
        {
            var projectFolder = tempFile.Parent as ProjectFolder;
            if (projectFolder == null)
            {
                throw new InvalidOperationException();
            }

            string attrFilePath = GetAttrFilePath(projectFolder.StorageItem.Id, tempFile.GetDesiredName(), tempFile.Id);
            // Passing false resets the attr file to Normal.
            File.SetAttributes(attrFilePath, isHidden ? FileAttributes.Hidden | FileAttributes.Normal : FileAttributes.Normal);
        }

        public IEnumerable<TempFile> GetTempFiles(IFolderItem parentItem)
        {
            var parent = parentItem as ProjectFolder;
            if (parent == null)
            {
                return new TempFile[0];
            }

            string directory = GetDirectory(parent.StorageItem.Id);
            if (!Directory.Exists(directory))
            {
                return new TempFile[0];
            }
            
            // Only top-level files are listed, so the "attr" subfolder's contents are not read as
            // temp files.
            string[] files = Directory.GetFiles(directory);
            // The Select is deferred, so the old-layout renames run each time the result is
            // enumerated, not here.
            return files.Select(filePath =>
            {
                filePath = ConvertFromOldVersion(filePath);
                string path = Path.GetFileName(filePath);
                // E.g. "report.docx.{guid}.~tmp" becomes "report.docx.{guid}", and the last dot
                // splits name "report.docx" from the guid.
                path = Path.ChangeExtension(path, null); // убираем '~tmp'
                int lastIndexOfDot = path.LastIndexOf('.');
                string filename = path.Substring(0, lastIndexOfDot);
                var id = new Guid(path.Substring(lastIndexOfDot + 1));
                return new TempFile(filePath, filename, id, this, _itemStateChangedNotifier, _settings, _storageDispatcher);
            });
        }

        private string GetDirectory(Guid parentId)
        {
            return Path.Combine(_rootFolder, "TempFiles", parentId.ToString());
        }

        private string GetAttrFilePath(Guid parentId, string name, Guid id)
        {
            return Path.Combine(GetDirectory(parentId), "attr", GetFileName(name, id));
        }

        private string GetFilePath(Guid parentId, string name, Guid id)
        {
            return Path.Combine(GetDirectory(parentId), GetFileName(name, id));
        }

        private string GetFileName(string name, Guid id)
        {
            return name + '.' + id + TEMP_FILE_EXTENSION;
        }

        /// <summary>
        /// An existing file is left untouched; the handle from File.Create is closed at once so the
        /// file is not left open.
        /// </summary>
        private static void CreateIfNotExists(string filePath)
        {
            if (File.Exists(filePath))
            {
                return;
            }

            string directory = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.Create(filePath).Close();
        }

        /// <summary>
        /// A file without the ".~tmp" extension gets a new guid and the extension appended to its
        /// whole name, e.g. "notes.txt" becomes "notes.txt.{guid}.~tmp", and gains an empty attr
        /// file.
        /// </summary>
        private string ConvertFromOldVersion(string filePath)
        {
            if (Path.GetExtension(filePath) == TEMP_FILE_EXTENSION)
            {
                return filePath;
            }
            string newFilePath = Path.Combine(Path.GetDirectoryName(filePath), GetFileName(Path.GetFileName(filePath), Guid.NewGuid()));
            File.Move(filePath, newFilePath);
            CreateIfNotExists(Path.Combine(Path.GetDirectoryName(newFilePath), "attr", Path.GetFileName(newFilePath)));
            return newFilePath;
        }
    }
}
