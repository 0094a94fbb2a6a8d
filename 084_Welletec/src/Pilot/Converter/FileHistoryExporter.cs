/*
 * Exports a document's file history into an object's file snapshots. Without version export, or
 * when the history is empty, only the actual files are exported. Otherwise previous snapshots are
 * filled from the history, the file-version data set is collected and history files are applied.
 * PostUpdateFileSnapshots then moves the newest snapshot into the actual one.
 */
using Welletec.AppPlugin;
using Welletec.Pilot.Common;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Files;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Converter
{
    internal class FileHistoryExporter : DocumentHistoryExporter
    {
        private const string CFG_FILE_HISTORY_TYPE = "#История файла";

        public FileHistoryExporter(
            IAppProvider appProvider,
            PluginDataSetExporter dataSetExporter,
            FilesExporter filesExporter,
            OrganozationUnitsCache cache,
            bool exportFiles,
            IExceptionListener exceptionListener,
            ImportCache importCache,
            IFileReportLogger logger,
            bool isExportAnnotations)
            : base(appProvider, dataSetExporter, filesExporter, cache, exportFiles, exceptionListener, importCache, null, logger, isExportAnnotations)
        {
        }

        public override void ExportHistory(int versionId, DObject obj, bool isExportVersions)
        {
            if (!isExportVersions)
            {
                ExportActualFiles(versionId, obj);
                return;
            }

            string path;
            // path is filled here and used below to request the file-version data set.
            var history = GetDocumentHistory(versionId, CFG_FILE_HISTORY_TYPE, out path);

            if (history.Count == 0)
            {
                ExportActualFiles(versionId, obj);
                return;
            }

            FillPreviousSnapshots(obj, history);

            IPluginDataSet fileData = _appProvider.AppMain.GetInfoAboutVersionsFiles(0, path);
            _dataSetExporter.ExportDs(
                fileData,
                CollectFilesHistory,
                string.Empty,
                new object[] { history });

            ApplyHistoryFiles(obj, history, versionId);
            PostUpdateFileSnapshots(obj);
        }

        protected override void PostUpdateFileSnapshots(DObject dObject)
        {
            // With no previous snapshots the actual snapshot is left as it is.
            if (dObject.PreviousFileSnapshots.Count == 0)
            {
                return;
            }

            // Snapshots are ordered newest first. The newest becomes the actual snapshot,
            // replacing its time, creator, reason and file list, and the rest stay as previous
            // snapshots. With snapshots from t1 < t2 < t3, the actual snapshot takes t3's files
            // and the previous list becomes t2, t1.
            var all = dObject.PreviousFileSnapshots.ToList();
            all = all.OrderByDescending(x => x.Created).ToList();

            var first = all.First();
            dObject.ActualFileSnapshot.Created = first.Created;
            dObject.ActualFileSnapshot.CreatorId = first.CreatorId;
            dObject.ActualFileSnapshot.Reason = first.Reason;

            dObject.ActualFileSnapshot.Files.Clear();
            dObject.ActualFileSnapshot.Files.AddRange(first.Files);
            
            dObject.PreviousFileSnapshots.Clear();
            for (var i = 1; i < all.Count; i++)
            {
                dObject.PreviousFileSnapshots.Add(all[i]);
            }
        }
    }
}
