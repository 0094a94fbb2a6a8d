/*
 * Watches a user folder and imports the documents that appear in it, and also imports files handed
 * over by callers. Files from a watcher event or from a full scan are filtered by type, sorted,
 * and processed one by one under a shared lock. Each file is first copied, or converted if it is
 * an email, image or OXPS file, into a dated backup subfolder of the watch path. That copy, not
 * the original, is queued through the base tracker. After each finalized document, empty backup
 * folders are removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Pdf;
using Welletec.Pilot.Common.Signatures;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Tools;
using log4net;
using log4net.Util;

namespace Welletec.Pilot.Client.AutoImport
{
    public class UserFolderDocumentTracker : FileDocumentTracker, IUserFolderDocumentTracker
    {
        private const string BACKUP_FOLDER_NAME_START = "backup_";
        /// <summary>
        /// One backup folder per day under the watch path, for example backup_ followed by the
        /// year-month-day of the current local date.
        /// </summary>
        private const string BACKUP_FOLDER_STRING_FORMAT = BACKUP_FOLDER_NAME_START + "{0:yyyy-MM-dd}";

        /// <summary>
        /// Name from the last watcher event that got past the filters. It is used to drop Changed
        /// or Renamed events that repeat that name, and is reset to null after each ProcessNewFile.
        /// </summary>
        private string _prevCreatedFileName;
        private readonly IFileSystemWatcherService _watcherService;
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _contextWrapper;
        private readonly IEmailConverter _emailConverter;
        /// <summary>
        /// Serializes watcher processing with ImportFiles, so two threads never back up or queue
        /// files at the same time.
        /// </summary>
        private readonly object _locker = new object();
        private readonly ILog _logger = LogManager.GetLogger("UserFolderDocumentTracker");
        private string _watchPath;

        public UserFolderDocumentTracker(IDocumentQueue documentQueue, IFileSystemWatcherService watcherService, IDialogService dialogService,
            IExtensionsService extensionService, IContextWrapper contextWrapper, IEmailConverter emailConverter)
            : base(documentQueue, extensionService)
        {
            _watcherService = watcherService;
            _dialogService = dialogService;
            _contextWrapper = contextWrapper;
            _emailConverter = emailConverter;

            // Subscribed at construction; events are dropped inside ProcessFiles until the tracker
            // is started.
            watcherService.Changed += ProcessFiles;
        }

        public bool IsSupported => true;

        public string WatchPath
        {
            get { return _watchPath; }
            // The path is also the root for backup folders, so it must be set before any file is
            // processed or imported.
            set
            {
                _watchPath = value;
                _watcherService.SetPath(_watchPath);
            }
        }

        public override void Start(bool processCurrent = true)
        {
            // The base tracker is always started with true; processCurrent only decides whether
            // the folder is scanned now.
            base.Start(true);

            if (processCurrent)
            {
                ProcessFiles(this, null);
            }
        }

        private void ProcessFiles(object sender, FileSystemEventArgs eventArgs)
        {
            lock (_locker)
            {
                if (!_started)
                    return;

                IEnumerable<string> filesNames;
                // A null argument means a full scan of the watch path. If the scan fails, nothing
                // is processed.
                if (eventArgs == null)
                {
                    filesNames = SafeGetFilesInDirectory(_watchPath);
                    if (filesNames == null)
                        return;
                }
                else
                {
                    _logger.Info(eventArgs.ChangeType);
                    _logger.Info(eventArgs.FullPath);

                    // A missing file counts as empty, so events for files already gone stop here.
                    if (IsFileEmpty(eventArgs.FullPath))
                        return;

                    switch (eventArgs.ChangeType)
                    {
                        case WatcherChangeTypes.Deleted:
                            return;
                        case WatcherChangeTypes.Changed:
                        case WatcherChangeTypes.Renamed:
                            // A Changed or Renamed event carrying the same name as the previous
                            // event is treated as a repeat and skipped.
                            if (_prevCreatedFileName == eventArgs.Name)
                                return;
                            break;
                    }

                    _prevCreatedFileName = eventArgs.Name;
                    filesNames = eventArgs.FullPath.ToEnumerable();
                }

                // OXPS files are added after the other supported types, and the whole list is then
                // sorted with NaturalComparer.Compare.
                var supportedDocuments = filesNames.Where(IsFileSupported).ToList();
                supportedDocuments.AddRange(filesNames.Where(IsOxpsFile).ToList());

                supportedDocuments.Sort(NaturalComparer.Compare);

                foreach (var filePath in supportedDocuments)
                {
                    _logger.InfoFormat("ProcessNewFile - {0}", filePath);

                    ProcessNewFile(filePath);
                }
            }
        }

        /// <summary>
        /// IO, access and argument errors, such as a missing directory or a null path, give null
        /// instead of throwing.
        /// </summary>
        private IEnumerable<string> SafeGetFilesInDirectory(string path)
        {
            try
            {
                return Directory.GetFiles(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// The source file is deleted afterwards once it is queued. On an IO error it is first copied
        /// raw into the backup folder, so it is not lost; after any other error it is left in place.
        /// </summary>
        internal void ProcessNewFile(string filePath)
        {
            var needDeleteFile = false;
            var converted = false;
            List<string> sourceFiles = null;
            Dictionary<string, string> attributes = null;

            if (!File.Exists(filePath))
                return;
            if (IsFileEmpty(filePath))
                return;

            // Signature-container-like files are imported only when the file, once unlocked,
            // really is a document container; otherwise they are left where they are.
            if (filePath.IsSignatureContainerAlike())
            {
                WaitForFileUnlocked(filePath);

                if (!AttachedSignature.IsDocumentContainer(filePath))
                {
                    return;
                }
            }

            try
            {
                ConvertAndAddFile(filePath, Guid.Empty);
                converted = true;
            }
            catch (IOException)
            {
                // An IO error still removes the original, but only after a raw copy of it is
                // placed in the backup folder.
                needDeleteFile = true;

                _dialogService.OnUiThreadAsync(() =>
                {
                    _dialogService.ShowError(string.Format(Resources.CannotAccessFileFormatString, filePath));
                });
            }
            catch (OxpsConvertationException ex)
            {
                // A failed OXPS conversion shows the message and leaves the source file in the
                // watch folder.
                _dialogService.OnUiThreadAsync(() =>
                {
                    _dialogService.ShowError(ex.Message);
                });
            }
            finally
            {
                if (needDeleteFile)
                    BackupFile(filePath, out sourceFiles, out attributes, true);

                // Clearing the name lets a later event for a file with the same name be processed
                // again.
                _prevCreatedFileName = null;
                if (converted || needDeleteFile)
                    DeleteFile(filePath);
            }
        }

        public bool IsSupportedFile(string filePath)
        {
            // Returns false while no watch path is set, because the backup copies need it.
            return !string.IsNullOrEmpty(_watchPath) &&
                   (IsFileSupported(filePath) || IsOxpsFile(filePath));
        }

        /// <summary>
        /// Filtering and sorting run on the caller's thread. The imports run on the thread pool,
        /// one after another, while holding the same lock as watcher processing.
        /// </summary>
        public Task ImportFiles(IEnumerable<string> filePaths, Guid targetParentId)
        {
            var files = filePaths.Where(IsSupportedFile).ToList();
            files.Sort(NaturalComparer.Compare);

            return Task.Run(() =>
            {
                lock (_locker)
                {
                    foreach (var file in files)
                    {
                        ImportFile(file, targetParentId);
                    }
                }
            });
        }

        /// <summary>
        /// Unlike ProcessNewFile, this never deletes the original and applies no
        /// signature-container check.
        /// </summary>
        private void ImportFile(string filePath, Guid targetParentId)
        {
            if (!File.Exists(filePath))
                return;

            if (IsFileEmpty(filePath))
                return;

            try
            {
                ConvertAndAddFile(filePath, targetParentId);
            }
            catch (IOException)
            {
                _dialogService.OnUiThreadAsync(() =>
                {
                    _dialogService.ShowError(string.Format(Resources.CannotAccessFileFormatString, filePath));
                });
            }
            catch (OxpsConvertationException ex)
            {
                _dialogService.OnUiThreadAsync(() =>
                {
                    _dialogService.ShowError(ex.Message);
                });
            }
        }

        private void ConvertAndAddFile(string filePath, Guid targetParentId)
        {
            List<string> sourceFiles;
            Dictionary<string, string> attributes;

            // A non-null sourceFiles list comes only from the email branch of BackupFile and
            // routes the copy to AddMessageFile.
            var newFilePath = BackupFile(filePath, out sourceFiles, out attributes);
            if (sourceFiles == null)
                AddFile(newFilePath, null, targetParentId);
            else
                AddMessageFile(newFilePath, sourceFiles, attributes, targetParentId);
        }

        /// <summary>
        /// Missing files count as empty; other errors from the file system reach the caller.
        /// </summary>
        private static bool IsFileEmpty(string filePath)
        {
            try
            {
                var info = new FileInfo(filePath);
                if (info.Length == 0)
                {
                    return true;
                }
            }
            catch (FileNotFoundException)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With withoutConversion false, email, image and OXPS files are converted, checked in that
        /// order. Any other file, or every file when withoutConversion is true, is copied byte for
        /// byte under its own extension.
        /// </summary>
        private string BackupFile(string filePath, out List<string> sourceFiles, out Dictionary<string, string> attributes, bool withoutConversion = false)
        {
            sourceFiles = null;
            attributes = null;

            var backupDir = Path.Combine(_watchPath, string.Format(BACKUP_FOLDER_STRING_FORMAT, DateTime.Now));
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }

            if (!withoutConversion)
            {
                WaitForFileUnlocked(filePath);
                if (filePath.IsEmailFile())
                {
                    // Path.GetExtension of the literal ".pdf" is ".pdf", so the converted email
                    // gets that extension.
                    var result = GetUniqueFilePath(backupDir, filePath, Path.GetExtension(".pdf"));
                    ConvertEmaillToXps(filePath, result, out sourceFiles, out attributes);
                    return result;
                }
                if (filePath.IsGraphicFile())
                {
                    var convResFile = GetUniqueFilePath(backupDir, filePath, Path.GetExtension(".pdf"));
                    new PdfAConstructor().CreatePdfFromImage(convResFile, filePath);
                    return convResFile;
                }
                if (filePath.IsOxpsAlike())
                {
                    var convResFile = GetUniqueFilePath(backupDir, filePath, Path.GetExtension(".xps"));
                    XpsConverter.ConvertOXpsToXps(filePath, convResFile);
                    return convResFile;
                }
            }

            var filename = GetUniqueFilePath(backupDir, filePath, Path.GetExtension(filePath));
            BackupFile(filePath, filename);
            return filename;
        }

        /// <summary>
        /// Adds "(n)" until the name is free. For a.txt with extension ".pdf" it tries a.pdf, then
        /// a(1).pdf, a(2).pdf and so on.
        /// </summary>
        private string GetUniqueFilePath(string directory, string fileName, string extension)
        {
            var suffix = string.Empty;
            var i = 0;
            string destFileName;
            do
            {
                destFileName = Path.Combine(directory, Path.GetFileNameWithoutExtension(fileName) + suffix + extension);
                suffix = $"({++i})";
            }
            while (File.Exists(destFileName));

            return destFileName;
        }

        protected void AddMessageFile(string filePath, List<string> sourceFiles, Dictionary<string, string> attributes, Guid targetParentId = new Guid())
        {
            var preferences = _contextWrapper.GetSettingsProvider().GetSettingValue(DefaultSettingsFeatures.EmlAttributesDictionaryKey).FirstNotNull();
            // When the HTML body is to be rendered and the converted file exists, the publish
            // listener path in Handle gets the first chance. Only if it declines is a DocumentInfo
            // built from the file.
            if (_emailConverter.IsHtmlBodyRenderNeeded(preferences) && File.Exists(filePath))
            {
                if (!Handle(filePath, string.Empty))
                {
                    var info = new DocumentInfo(filePath)
                    {
                        AttachedSourceFiles = sourceFiles,
                        Attributes = attributes,
                        TargetParentId = targetParentId
                    };
                    _documentToFilenameMap[info] = filePath;
                    OnDocumentFound(info);
                }
                return;
            }

            // In any other case the document carries only its attached source files, attributes
            // and target, without a file path.
            var documentInfo = new DocumentInfo
            {
                AttachedSourceFiles = sourceFiles,
                Attributes = attributes,
                TargetParentId = targetParentId
            };
            // The map lets the base tracker find the file again for a document when it is
            // finalized.
            _documentToFilenameMap[documentInfo] = filePath;
            OnDocumentFound(documentInfo);
        }

        private void ConvertEmaillToXps(string input, string output, out List<string> sourceFiles, out Dictionary<string, string> attributes)
        {
            WaitForFileUnlocked(input);
            var preferences = this._contextWrapper.GetSettingsProvider().GetSettingValue(DefaultSettingsFeatures.EmlAttributesDictionaryKey).FirstNotNull();
            // The converter list is null if the extensions service or its renderer service is
            // absent.
            var converters = this._contextWrapper.GetExtensionsService()?.GetService<IHtmlRenderer>()?.ToList();
            _emailConverter.ConvertEmaillToXps(preferences, input, output, converters, out sourceFiles, out attributes);
        }
        
        protected override AutoimportSource AutoimportSource
        {
            get { return AutoimportSource.Folder; }
        }

        protected internal override void FinalizeDocument(DocumentInfo document, bool succeed)
        {
            // Cleanup runs after every finalized document, whether it succeeded or not.
            base.FinalizeDocument(document, succeed);
            CleanUpBackupFolders();
        }

        private bool IsFileSupported(string filePath)
        {
            return filePath.IsSupportedDocument() || filePath.IsGraphicFile()
                                                  || filePath.IsEmailFile() || filePath.IsSignatureContainerAlike();
        }

        private bool IsOxpsFile(string filePath)
        {
            return filePath.IsOxpsAlike();
        }

        /// <summary>
        /// Polls every 200 ms until the file opens for shared reading, with no time limit; a file
        /// kept locked blocks the caller, and the lock with it. Only a lock (an IO error) is waited
        /// out; a file that may not be read at all throws to the caller. OpenOrCreate creates an
        /// empty file if the path is gone.
        /// </summary>
        private static void WaitForFileUnlocked(string filePath)
        {
            var delay = TimeSpan.FromMilliseconds(200);

            while (true)
            {
                try
                {
                    using (File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
                    {
                        break;
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(delay);
                }
            }
        }

        private static void BackupFile(string filePath, string backupFilePath)
        {
            WaitForFileUnlocked(filePath);
            // File.Create overwrites the destination, and GetUniqueFilePath picks a name that does
            // not exist yet.
            using (var sourceFileStream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
            using (var destFileStream = File.Create(backupFilePath))
            {
                sourceFileStream.CopyTo(destFileStream);
            }
        }

        private void CleanUpBackupFolders()
        {
            // Matches any subfolder whose name starts with "backup_", not only the dated ones.
            var backupFolders = Directory.EnumerateDirectories(WatchPath).Where(x => Path.GetFileName(x).StartsWith(BACKUP_FOLDER_NAME_START, StringComparison.Ordinal));
            foreach (var backupFolder in backupFolders)
            {
                // Only folders with no files or subfolders are deleted. A folder in use raises
                // IOException, which is swallowed, and the folder is tried again after the next
                // document.
                if (!Directory.EnumerateFileSystemEntries(backupFolder).Any())
                {
                    try
                    {
                        Directory.Delete(backupFolder, recursive: true);
                    }
                    catch (IOException) { }
                }
            }
        }

        private static void DeleteFile(string filePath)
        {
            // Nothing happens if the file is already gone.
            if (!File.Exists(filePath))
                return;
            FileHelper.DeleteFile(filePath);
        }
    }
}
