/*
 * Copies a source document's files into a target object's file snapshots, either for the current
 * version only or for its whole version history. The current version's files go straight into
 * ActualFileSnapshot. When versions are wanted, the version list is read first and one empty
 * HistoryData is built per version. Each file row of those versions is then fetched, uploaded and
 * attached to its HistoryData, and each entry becomes a previous snapshot matched by creation
 * time. A final pass rotates file lists between the snapshots by date, and errors while fetching
 * or uploading a single file are reported to the exception listener and that file is skipped.
 */
namespace Welletec.Pilot.Converter.Tools
{
    using Welletec.Pilot.Common;
    using Welletec.Pilot.Common.Utils;
    using Welletec.Pilot.Converter.Cache;
    using Welletec.Pilot.Converter.Files;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.DataModifier;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Annotations;
    using log4net;

    /// <summary>
    /// Экспортер истории документов
    /// </summary>
    internal class DocumentHistoryExporter
    {
        #region Константы

        /// <summary>
        /// Атрибут "Причина замены"
        /// </summary>
        private const string CFG_ATTR_REASON_FOR_REPLACEMENT = "#Причина изменения";

        /// <summary>
        /// История документа
        /// </summary>
        private const string CFG_DOCUMENT_HISTORY_TYPE = "#История документа";

        #endregion

        #region Поля

        /// <summary>
        /// Конфигурация
        /// </summary>
        protected readonly AppPlugin.IAppProvider _appProvider;

        /// <summary>
        /// Экправтер из датасета
        /// </summary>
        protected readonly PluginDataSetExporter _dataSetExporter;

        /// <summary>
        /// Экспортер файлов
        /// </summary>
        private readonly FilesExporter _filesExporter;

        /// <summary>
        /// Кэш организационной структуры
        /// </summary>
        private readonly OrganozationUnitsCache _cache;

        /// <summary>
        /// Экспортирует файлы
        /// </summary>
        private readonly bool _exportFiles;

        /// <summary>
        /// Листенер ошибок
        /// </summary>
        private readonly IExceptionListener _exceptionListener;

        /// <summary>
        /// Кэш при экспорте
        /// </summary>
        private readonly ImportCache _importCache;

        /// <summary>
        /// Экспортер файлов ЭКМ
        /// </summary>
        private readonly EcmFilesExporter _ecmFilesExporter;
        
        /// <summary>
        /// Receives one report entry per exported file, pairing the source file id with the id of
        /// its uploaded body.
        /// </summary>
        private readonly IFileReportLogger _logger;

        /// <summary>
        /// Флаг экспорта аннотаций из pdf-, xps-файлов
        /// </summary>
        private readonly bool _isExportAnnotations;

        /// <summary>
        /// Экспортер аннотаций
        /// </summary>
        private readonly FileAnnotationExporter _annotationExporter;

        /// <summary>
        /// Логер ошибок
        /// </summary>
        private readonly ILog _errorLogger;

        #endregion

        #region Constructor

        /// <summary>
        /// Инициализирует экспорт истории
        /// </summary>
        public DocumentHistoryExporter(AppPlugin.IAppProvider appProvider,
            PluginDataSetExporter dataSetExporter, FilesExporter filesExporter,
            OrganozationUnitsCache cache, bool exportFiles, IExceptionListener exceptionListener, ImportCache importCache,
            EcmFilesExporter ecmFilesExporter, IFileReportLogger logger, bool isExportAnnotations)
        {
            // Only these five dependencies are checked. The ECM exporter is always called through
            // ?., so a null one simply skips ECM handling.
            if (appProvider == null)
            {
                throw new ArgumentNullException(nameof(appProvider));
            }

            if (dataSetExporter == null)
            {
                throw new ArgumentNullException(nameof(dataSetExporter));
            }

            if (filesExporter == null)
            {
                throw new ArgumentNullException(nameof(filesExporter));
            }

            if (cache == null)
            {
                throw new ArgumentNullException(nameof(cache));
            }

            if (importCache == null)
            {
                throw new ArgumentNullException(nameof(importCache));
            }

            _appProvider = appProvider;
            _dataSetExporter = dataSetExporter;
            _filesExporter = filesExporter;
            _cache = cache;
            _exportFiles = exportFiles;
            _exceptionListener = exceptionListener;
            _importCache = importCache;
            _ecmFilesExporter = ecmFilesExporter;
            _logger = logger;
            _isExportAnnotations = isExportAnnotations;
            _annotationExporter = new FileAnnotationExporter();
            _errorLogger = LogManager.GetLogger("ErrorLogger");
        }

        #endregion

        #region Методы

        /// <summary>
        /// Экспорт истории
        /// </summary>
        public virtual void ExportHistory(int versionId, DObject obj, bool isExportVersions)
        {
            // The actual files are exported even when versions are skipped. ActualFileSnapshot
            // must be filled before PostUpdateFileSnapshots, which merges it with the previous
            // snapshots.
            ExportActualFiles(versionId, obj);
            if (!isExportVersions)
            {
                return;
            }

            string versionIds;
            // versionIds comes back as a comma-separated list, e.g. "5,9,12", so the files of all
            // history versions are requested in one call.
            var historyCollection = GetDocumentHistory(versionId, CFG_DOCUMENT_HISTORY_TYPE, out versionIds);
            var ds = _appProvider.AppMain.GetInfoAboutVersionsFiles(0, versionIds);

            // Each file row lands in the HistoryData whose VersionId equals its _ID_DOCUMENT;
            // versions without file rows keep an empty Files list.
            _dataSetExporter.ExportDs(ds, CollectFilesHistory, String.Empty, historyCollection);

            // Order matters: snapshots must exist before ApplyHistoryFiles looks them up by
            // Created, and the rotation in PostUpdateFileSnapshots needs both actual and previous
            // snapshots filled.
            FillPreviousSnapshots(obj, historyCollection);
            ApplyHistoryFiles(obj, historyCollection, versionId);

            PostUpdateFileSnapshots(obj);
            _ecmFilesExporter?.PostUpdateEcmFiles(obj);
        }

        /// <summary>
        /// Adds one snapshot per history entry, keeping its time and reason but no files yet. An
        /// empty creator name falls back to creator id 1; otherwise the name is mapped through the
        /// organisation cache.
        /// </summary>
        protected void FillPreviousSnapshots(DObject obj, IList<HistoryData> historyDataList)
        {
            foreach (var history in historyDataList)
            {
                var creatorId = 1;
                if (!string.IsNullOrEmpty(history.Creator))
                {
                    creatorId = _cache.GetPersonNewId(history.Creator);
                }
                var snapshot = new DFilesSnapshot() 
                { 
                    Created = history.Created.ToUniversalTime(),
                    CreatorId = creatorId,
                    Reason = history.Reason
                };
                obj.PreviousFileSnapshots.Add(snapshot);
            }
        }

        /// <summary>
        /// Сдвиг FileSnapshots на один назад
        /// </summary>
        protected virtual void PostUpdateFileSnapshots(DObject dObject)
        {
            // With no history there is nothing to rotate, and the actual snapshot stays as
            // exported.
            if (dObject.PreviousFileSnapshots.Count == 0)
            {
                return;
            }

            var previous = dObject.PreviousFileSnapshots.ToList();
            previous.Add(dObject.ActualFileSnapshot.Clone());
            // Sorted newest first. The loop gives each entry the files of the next newer one, and
            // the newest gets the oldest entry's files; e.g. entries dated 1, 2, 3 holding files
            // a, b, c end up holding b, c, a.
            previous = previous.OrderByDescending(x => x.Created).ToList();

            // Taken before the loop, because the first iteration overwrites the oldest entry's
            // files.
            var oldFileSnapshot = previous.Last().Clone();
            for (var i = previous.Count - 1; i > 0; i--)
            {
                previous[i].Files.Clear();
                previous[i].Files.AddRange(previous[i - 1].Files);
            }

            previous[0].Files.Clear();
            previous[0].Files.AddRange(oldFileSnapshot.Files);

            // The newest-dated entry supplies the time, creator, reason and files of the actual
            // snapshot, whichever entry that was.
            var actual = previous.First();
            dObject.ActualFileSnapshot.Created = actual.Created;
            dObject.ActualFileSnapshot.CreatorId = actual.CreatorId;
            dObject.ActualFileSnapshot.Reason = actual.Reason;
            dObject.ActualFileSnapshot.Files.Clear();
            dObject.ActualFileSnapshot.Files.AddRange(actual.Files);

            // The remaining entries are re-added oldest first. If the actual clone was not the
            // newest, it stays among them as a previous snapshot.
            dObject.PreviousFileSnapshots.Clear();
            for (var i = previous.Count - 1; i > 0; i--)
            {
                dObject.PreviousFileSnapshots.Add(previous[i]);
            }
        }

        /// <summary>
        /// Экспорт последней версии файла
        /// </summary>
        protected void ExportActualFiles(int versionId, DObject obj)
        {
            var ds = _appProvider.AppMain.GetInfoAboutVersion(0, string.Empty, string.Empty, string.Empty, versionId, 7); //7 - файлы

            var actualFiles = new List<DFile>();

            // CollectFiles runs once per row of ds and receives versionId and actualFiles as its
            // parameters, in that order.
            _dataSetExporter.ExportDs(ds, CollectFiles, string.Empty, versionId, actualFiles);

            ApplyActualFiles(obj, actualFiles, versionId);
        }

        /// <summary>
        /// Добавление файлов в ActualFileSnapshot 
        /// </summary>
        private void ApplyActualFiles(DObject obj, ICollection<DFile> actualFiles, int versionId)
        {
            // The actual snapshot takes the object's own creation time and creator, not values
            // from the file rows.
            obj.ActualFileSnapshot.Created = obj.Created;
            obj.ActualFileSnapshot.CreatorId = obj.CreatorId;
            ApplyFiles(obj, versionId, actualFiles, obj.ActualFileSnapshot);
        }

        /// <summary>
        /// Получение списка версий из истории версий документа 
        /// </summary>
        protected IList<HistoryData> GetDocumentHistory(int versionId, string typeName, out string versionIds)
        {
            var list = new List<HistoryData>();
            var builder = new StringBuilder();
            
            var ds = _appProvider.AppMain.GetVersionList(0, typeName, versionId.ToString());

            // AddHistoryData fills list and builder row by row, so list order follows the row
            // order of ds.
            _dataSetExporter.ExportDs(ds, AddHistoryData, string.Empty, list, builder);

            versionIds = builder.ToString();

            return list;
        }

        private void AddHistoryData(AppPlugin.IPluginDataSet ds, params object[] objects)
        {
            var list = (List<HistoryData>)objects[0];
            var builder = (StringBuilder)objects[1];
            var date = ds.AsDateTime("_DATEOFCREATE").ToUniversalTime();
            var owner = ds.AsString("_OWNER");
            var id = ds.AsInteger("_ID_VERSION");
            // Each row costs an extra server request to read the change reason.
            var reason = this.GetAttributeValue(id, CFG_ATTR_REASON_FOR_REPLACEMENT);
            list.Add(new HistoryData(id, date, owner, reason));
            // A comma is written only before the second and later ids: 5, then 9, then 12 gives
            // "5,9,12".
            builder.AppendFormat(!String.IsNullOrEmpty(builder.ToString()) ? ",{0}" : "{0}", id);
        }

        private string GetAttributeValue(int versionId, string attrName)
        {
            // Request type 2 returns the version's attributes as rows. The row located by _NAME
            // supplies the value, and an absent attribute gives an empty string.
            var ds = _appProvider.AppMain.GetInfoAboutVersion(0, string.Empty, string.Empty, string.Empty, versionId, 2);
            if (ds.Locate("_NAME", attrName))
            {
                return ds.AsString("_VALUE");
            }

            return string.Empty;
        }

        /// <summary>
        /// (!)Выгрузка файлов по истории версий
        /// </summary>
        protected void CollectFilesHistory(AppPlugin.IPluginDataSet src, object[] param)
        {
            var historyCollection = (IList<HistoryData>)param[0];
            var id = src.AsInteger("_ID_FILE");
            // _ID_DOCUMENT is the version id that ties this file to its HistoryData entry.
            var versionId = src.AsInteger("_ID_DOCUMENT");
            var fileName = src.AsString("_NAME");
            var localFileName = src.AsString("_LOCALNAME");
            var created = src.AsDateTime("_DATEOFCREATE").ToUniversalTime();
            var modified = src.AsDateTime("_MODIFIED").ToUniversalTime();
            var size = src.AsInteger("_SIZE");
            var crc = src.AsInteger("_CRC");
            var annotationFiles = new List<DFile>();
            var file = UploadObjectFiles(versionId, id, fileName, localFileName, size, crc, created, modified, annotationFiles);
            // A file that failed or was not found is skipped without a report entry.
            if (file == null)
            {
                return;
            }
            this._logger.WriteReportLog(id, file.Body.Id);
            AddHistory(versionId, historyCollection, file, annotationFiles);
        }

        /// <summary> Выгрузка файлов по истории (только первой версии).
        /// </summary>
        private void CollectFiles(AppPlugin.IPluginDataSet src, params object[] param)
        {
            // Parameters arrive positionally from ExportActualFiles: the version id first, then
            // the list to fill.
            var versionId = (int)param[0];
            var actualFiles = (List<DFile>)param[1];

            var id = src.AsInteger("_ID_FILE");
            var fileName = src.AsString("_NAME");
            var localFileName = src.AsString("_LOCALNAME");
            var created = src.AsDateTime("_DATEOFCREATE").ToUniversalTime();
            var modified = src.AsDateTime("_MODIFIED").ToUniversalTime();
            var size = src.AsInteger("_SIZE");
            var crc = src.AsInteger("_CRC");
            var annotationFiles = new List<DFile>();

            var file = UploadObjectFiles(versionId, id, fileName, localFileName, size, crc, created, modified, annotationFiles);
            if (file == null)
            {
                return;
            }

            // The main file is added before its annotation files.
            actualFiles.Add(file);
            actualFiles.AddRange(annotationFiles);
            this._logger.WriteReportLog(id, file.Body.Id);
        }

        private void AddHistory(int versionId, ICollection<HistoryData> historyDataList, DFile file, IList<DFile> annotationFiles)
        {
            if (historyDataList.Count <= 0)
            {
                return;
            }

            // Every entry with a matching VersionId receives the file and its annotations, so
            // entries with duplicate version ids share the same files.
            foreach (var history in historyDataList)
            {
                if (history.VersionId == versionId)
                {
                    if (file != null)
                    {
                        history.Files.Add(file);
                    }

                    if (annotationFiles != null && annotationFiles.Any())
                    {
                        history.Files.AddRange(annotationFiles.ToArray());
                    }
                }
            }
        }

        private DFile UploadObjectFiles(int versionId, int fileId, string fileName, string localFileName, int size, int crc,
            DateTime created, DateTime modified, ICollection<DFile> annotationFiles)
        {
            var filepath = String.Empty;
            try
            {
                // filepath receives the local path of the file's content. The finally block
                // deletes that path whatever the outcome, including when files are not exported.
                var dFile = _filesExporter.GetDFile(versionId, fileId, fileName, localFileName, size, crc, created, modified, out filepath);
                if (dFile == null)
                {
                    return null;
                }

                // With export off, the description is returned without any upload.
                if (!_exportFiles)
                {
                    return dFile;
                }

                // Если сохраняем аннотации то удаляем аннотации из присланного файла, выделяем и выгружаем аннотации, файл без аннотаций кладем в филестор
                if (_isExportAnnotations)
                {
                    if (FileExtensionHelper.IsXpsAlike(fileName))
                    {
                        try
                        {
                            // Annotations are stripped from the file at filepath itself. Each one
                            // becomes a separate DFile, uploaded from its own stream and handed
                            // back through annotationFiles.
                            var xpsAnnotations = _annotationExporter.DeleteAnnotationFromFile(filepath);
                            var documentInfos = _annotationExporter.GetAnnotationDocumentInfos(xpsAnnotations);
                            foreach (var document in documentInfos.ToList())
                            {
                                var annotationFile = _filesExporter.GetAnnotationDFile(document);
                                _filesExporter.UploadFileToServer(annotationFile.Body, document.GetStream());
                                annotationFiles.Add(annotationFile);
                            }
                        }
                        catch (Exception)
                        {
                            // A failure here is reported, but the main file is still uploaded.
                            _exceptionListener.HandleError(new ConverterException("Не получилось достать замечания из документа " + versionId));
                        }
                    }

                    _errorLogger.Info($"There is file. filePath = {filepath}. {File.Exists(filepath)}.");
                    _errorLogger.Info("MD5 = " + FileHelper.ComputeMd5(filepath).ToOldMd5String() +".");

                    // The description is rebuilt from the file on disk, which for XPS-like files
                    // no longer holds annotations. This step runs for every file when annotation
                    // export is on.
                    dFile = _filesExporter.GetUpdatedDFile(dFile, filepath);
                }
                
                _filesExporter.UploadFileToServer(dFile.Body, filepath);

                return dFile;
            }
            catch (Exception e)
            {
                // Any failure is reported and null is returned, so callers skip the file.
                _exceptionListener.HandleError(new ConverterException(e));
            }
            finally
            {
                if (filepath != null)
                {
                    FileHelper.DeleteFile(filepath);
                }
            }

            return null;
        }
        
        protected void ApplyHistoryFiles(DObject obj, ICollection<HistoryData> historyCollection, int versionId)
        {
            if (!historyCollection.Any())
            {
                return;
            }

            foreach (var historyData in historyCollection)
            {
                // A copy is passed because ApplyFiles removes entries from its collection; the
                // HistoryData list itself stays intact.
                var files = historyData.Files.ToList();

                // Snapshots are matched by exact creation time. Two entries with the same time
                // both go to the first matching snapshot.
                var previousSnapshot = obj.PreviousFileSnapshots.FirstOrDefault(s => s.Created == historyData.Created);
                if (previousSnapshot != null)
                {
                    ApplyFiles(obj, versionId, files, previousSnapshot);
                }
            }
        }

        private void ApplyFiles(DObject obj, int versionId, ICollection<DFile> files, DFilesSnapshot snapshot)
        {
            if (!files.Any())
            {
                return;
            }

            // At most one main file is taken: the first XPS-like file, or failing that the first
            // supported document.
            var file = files.FirstOrDefault(f => FileExtensionHelper.IsXpsAlike(f.Name));
            if (file != null)
            {
                snapshot.AddFile(file, obj.CreatorId, obj.Created);
                files.Remove(file);
            }
            else
            {
                var secondFile = files.FirstOrDefault(f => FileExtensionHelper.IsSupportedDocument(f.Name));
                if (secondFile != null)
                {
                    snapshot.AddFile(secondFile, obj.CreatorId, obj.Created);
                    files.Remove(secondFile);
                }
            }

            // All annotation files go into the snapshot next and are removed, leaving only other
            // files.
            var annotationFiles = files.Where(f => FileExtensionHelper.IsAnnotationFile(f.Name)).ToList();
            snapshot.AddFiles(annotationFiles, obj.CreatorId, obj.Created);
            foreach (var f in annotationFiles)
            {
                files.Remove(f);
            }

            var objectType = _importCache.NewTypes.Find(x => x.Id == obj.TypeId);
            // For mountable types with files, the leftovers go to the ECM exporter instead of the
            // snapshot; otherwise they are added as ordinary files.
            if (objectType.IsMountable && objectType.HasFiles)
            {
                _ecmFilesExporter?.ApplyEcmFiles(obj, files, versionId);
                return;
            }

            snapshot.AddFiles(files, obj.CreatorId, obj.Created);
        }

        #endregion
    }
}
