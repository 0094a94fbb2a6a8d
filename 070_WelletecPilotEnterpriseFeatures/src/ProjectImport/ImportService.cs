/*
 * Lets the user pick an .xml or .zip project package and decides which directory to import from.
 * It then builds a ProjectImporter whose components share one ImportReport and
 * LoadedObjectsManager, and starts the import asynchronously. When the importer completes, the
 * temporary directory used for a zip package is deleted.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.Client.Services.ImportService;
using Welletec.Pilot.Client.ZipManager;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Dialogs;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    public class ImportService : IImportService
    {
        private IDialogService _dialogService;
        private IZipManager _zipManager;

        public void Import(IContextWrapper context, IMultiSelectManager multiSelectManager, IXpsImportManager importerManager, IConnectionListener connectionListener, IDialogService dialogService, INavigationProvider navigationProvider)
        {
            // The filter lists both extensions in the dialog text and in the pattern.
            var dlgOpenPath = Client.Properties.Resources.OpenDocumentSupportedTypes + " (*.zip;*.xml;)|*.zip;*.xml";

            _dialogService = dialogService;
            var result = _dialogService.ShowOpenFileDialog(Client.Properties.Resources.ImportingProject, dlgOpenPath, false, null, out var filenames);
            // The dialog returns a nullable bool, so cancelling, which gives false or null, ends
            // the import.
            if (result == true)
            {
                var filename = filenames.FirstOrDefault();
                if (filename == null)
                    return;

                // Reset on each call, so the completion handler only deletes a directory when this
                // run used a zip.
                _zipManager = null;

                string directoryPath;
                // The extension is lowercased, so ".ZIP" and ".Xml" also match; any other
                // extension ends the import.
                switch (Path.GetExtension(filename).ToLower())
                {
                    case ".xml":
                        // For an xml package, the import reads from the folder next to the chosen
                        // file.
                        directoryPath = Path.GetDirectoryName(filename);
                        break;
                    case ".zip":
                        // A zip gets a fresh random folder under the temp path, and the zip
                        // manager is pointed at the chosen archive.
                        directoryPath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), Path.GetRandomFileName());
                        _zipManager = multiSelectManager.ZipManager;
                        _zipManager.SetCurrentFile(filename);
                        break;
                    default:
                        return;
                }
                var importReport = new ImportReport();
                var loadedObjectsManager = new LoadedObjectsManager();
                var fileImporter = new FileImporter(directoryPath, importReport, importerManager, context, loadedObjectsManager);
                // Report, file importer and loaded-objects manager are the same instances across
                // the worker and the importer.
                var importer = new ProjectImporter(new ProjectImportWorker(context, multiSelectManager.XpsFileContentProvider, new XpsImportManager(_dialogService.UiThreadDispatcher, context), _dialogService, importReport, fileImporter, loadedObjectsManager), _dialogService, context, connectionListener, fileImporter, guid => { });
                importer.Completed += ProjectImporterOnCompleted;
                importer.ImportProjectAsync(directoryPath, new ExceptionInvoker(), _zipManager);
            }
        }

        /// <summary>
        /// Deletes the directory recursively only for zip imports; any failure is shown to the user
        /// rather than thrown.
        /// </summary>
        private void ProjectImporterOnCompleted(object sender, string directoryPath)
        {
            try
            {
                if (_zipManager != null)
                {
                    Directory.Delete(directoryPath, true);
                }
            }
            catch (Exception e)
            {
                _dialogService.ShowException(e);
            }
        }
    }
}
