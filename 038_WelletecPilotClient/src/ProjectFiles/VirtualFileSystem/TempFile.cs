/*
 * Represents a temporary file kept on disk outside pilot storage as a project file system item.
 * Moves, renames, deletion and the hidden flag go through ITempFileStorage, and the item keeps its
 * cached path and name in step with the results it returns. Size and timestamps are read and
 * written directly on the file through long-path-aware File and FileInfo. Version operations are
 * no-ops returning empty results, and the state is always an ordinary working copy. IsTempFileName
 * is the static test that classifies a file name as temporary by extension and naming patterns.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Welletec.Pilot.Client.ProjectFiles.Tools.GroupOperationResult;
using Welletec.Pilot.Core;
using Pri.LongPath;
using File = Pri.LongPath.File;
using FileInfo = Pri.LongPath.FileInfo;
using Path = Pri.LongPath.Path;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    /// <summary>
    /// Временный файл.
    /// </summary>
    public class TempFile : ProjectItem, IFileItem, IOpenedFileMonitorVisible
    {
        /// <summary>
        /// Путь до файла.
        /// </summary>
        private string _filePath;

        /// <summary>
        /// Идентификатор.
        /// </summary>
        private readonly Guid _id;

        /// <summary>
        /// Хранилище временных файлов.
        /// </summary>
        private readonly ITempFileStorage _storage;

        /// <summary>
        /// Имя файла.
        /// </summary>
        private string _name;

        /// <summary>
        /// Создает новый экземпляр класса <see cref="TempFile"/>.
        /// </summary>
        public TempFile(string filePath, string name, Guid id, ITempFileStorage storage, IShellHelper shellHelper) : base(shellHelper)
        {
            _filePath = filePath;
            _id = id;
            _storage = storage;
            _name = name;
            Initialized();
        }

        /// <summary>
        /// Идентификатор.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }

        public string FilePath
        {
            get { return _filePath; }
        }

        public void Close()
        {
            //do nothing
        }

        /// <summary>
        /// Размер файла.
        /// </summary>
        public long Size
        {
            get
            {
                // A new FileInfo is created on each read, so the size reflects the file on disk at
                // that moment.
                var info = new FileInfo(_filePath);

                return info.Length;
            }
        }

        public override string GetDesiredName()
        {
            return _name;
        }

        public override bool IsDirectory
        {
            get { return false; }
        }

        public override bool IsHidden
        {
            // The hidden state is kept by the temp file storage, not read from file attributes.
            get { return _storage.GetIsHidden(this); }
        }

        public override bool IsTempItem
        {
            get { return true; }
        }

        public override DateTime LastAccessTime
        {
            get
            {
                // All three timestamps are read in UTC, the same time base the setters below use.
                return File.GetLastAccessTimeUtc(_filePath);
            }
        }

        public override DateTime LastWriteTime
        {
            get
            {
                return File.GetLastWriteTimeUtc(_filePath);
            }
        }

        public override DateTime CreationTime
        {
            get
            {
                return File.GetCreationTimeUtc(_filePath);
            }
        }

        protected override ProjectFileState CalculateState()
        {
            return ProjectFileState.OrdinaryWorkingCopy;
        }

        public override void Move(string newName, IFolderItem oldParent, IFolderItem newParent)
        {
            // The parent is set first; the storage returns the new disk path, which replaces the
            // cached one before the name is updated and the parent recomputes names.
            SetParent(newParent);
            _filePath = _storage.Move(this, newName, oldParent, newParent);
            _name = newName;
            Parent.InvalidateName(this, true);
        }

        public override void Rename(string newTitle)
        {
            // The storage performs the rename on disk and returns the resulting path.
            _filePath = _storage.Rename(this, newTitle);
            _name = newTitle;
            Parent.InvalidateName(this, true);
        }

        public Stream GetStream()
        {
            // OpenOrCreate creates an empty file if none exists at the path; the caller owns the
            // returned stream and must dispose it.
            return File.Open(_filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        }

        public override void Delete()
        {
            _storage.Delete(this, Parent);
        }

        public override void ReplaceWith(ProjectItem item)
        {
            // Throws InvalidCastException if item is not an IFileItem.
            var fileItem = (IFileItem)item;
            ProjectItemExtentions.ReplaceFileWith(this, fileItem);
        }


        public override FileOperationResult Revert(bool forcibly)
        {
            return new FileOperationResult();
        }

        public override void Download()
        {
        }

        public override void SetIsHidden(bool value)
        {
            _storage.SetIsHidden(this, value);
        }

        public override void SetCreationTime(DateTime creation)
        {
            File.SetCreationTimeUtc(_filePath, creation);
        }

        public override void SetLastAccessTime(DateTime creation)
        {
            File.SetLastAccessTimeUtc(_filePath, creation);
        }

        public override void SetLastWriteTime(DateTime modifed)
        {
            File.SetLastWriteTimeUtc(_filePath, modifed);
        }

        public override FileOperationResult Discard(bool forcibly)
        {
            return new FileOperationResult();
        }

        public override FileOperationResult GetLatestVersion(bool forcibly)
        {
            return new FileOperationResult();
        }

        public override FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            return new FileOperationResult();
        }

        /// <summary>
        /// Является ли файл временным?
        /// </summary>
        /// <param name="name">Имя файла.</param>
        /// <returns>Временный ли это файл.</returns>
        public static bool IsTempFileName(string name)
        {
            // Lowercasing makes every comparison below case-insensitive; GetExtension keeps the
            // leading dot, for example .tmp, and returns an empty string when there is no
            // extension.
            name = name.ToLower();
            var ext = Path.GetExtension(name);
            // Because && binds tighter than ||, the atmp test needs both the prefix and no
            // extension. Examples: report.docx.tmp matches through tmp, plan.dwl2 through dwl,
            // ~$report.docx through the ~$ prefix, and file.ba~ through the tilde in its
            // extension.
            return string.Equals(".bak", ext)
                   || ext.Contains("tmp")
                   || ext.Contains("dwl")
                   || IsRvtBakFile(name, ext)
                   || IsExcelBakFile(name, ext)
                   || name.StartsWith("atmp") && string.IsNullOrEmpty(ext)
                   || name == "thumbs.db"
                   || ext.IndexOfAny(new[] { '~', '#', '$' }) != -1
                   || ext == ".pdnsave"
                   || ext == ".pdnbak"
                   || name.StartsWith("~$");
        }

        private static bool IsRvtBakFile(string name, string ext)
        {
            try
            {
                // Only names whose extension contains rvt are tested; model.0001.rvt matches the
                // pattern through the digit run before the extension, while model.rvt has no
                // digits and does not.
                if (ext.Contains("rvt"))
                {
                    var match = Regex.Match(name, @".\d+.rvt", RegexOptions.IgnoreCase);
                    if (match.Success)
                        return true;
                }
            }
            catch (Exception)//можно нарваться на длинный путь, отклоняем
            {
                return false;
            }

            return false;
        }

        private static bool IsExcelBakFile(string name, string ext)
        {
            // Only extensionless names qualify; the whole name must be eight hex digits such as
            // 1a2b3c4d, and since the name was lowercased, 1A2B3C4D matches too.
            if (!string.IsNullOrEmpty(ext))
                return false;

            return Regex.IsMatch(name, @"^[0-9a-f]{8}$");
        }
    }
}
