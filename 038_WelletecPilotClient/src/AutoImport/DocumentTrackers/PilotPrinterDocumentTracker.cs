/*
 * Turns jobs printed to the Pilot XPS and Pilot PDF printers into auto-import documents.
 * CreatePrintersMonitor must run first: it settles the output folder and attaches a monitor for
 * each of those printers that is installed. When a monitor reports a finished job, the fixed
 * temporary output file is renamed after the job's document name. The source file is guessed from
 * the files the storage lists as open, and both paths go to AddFile. Handle lets the publish
 * listener claim a file before the base handling does.
 */
using System;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Client.ECM;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Tools;
using log4net;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.AutoImport.DocumentTrackers
{
    class PilotPrinterDocumentTracker : FileDocumentTracker, IDisposable
    {
        /// <summary>
        /// Starts as the common application printer folder; a non-empty PrinterOutputFolder setting
        /// replaces it in CreatePrintersMonitor.
        /// </summary>
        private string _tmpPrinterOutputFolderPath;

        private readonly IDialogService _dialogService;
        private readonly IPilotStorage _pilotStorage;
        private readonly IPublishListener _publishListener;
        /// <summary>
        /// Both monitors stay null when their printer is not installed or the folder is missing,
        /// hence the null-conditional calls in Dispose.
        /// </summary>
        private PilotXpsPrinterMonitor _monitorXpsPrinter;
        private PilotPdfPrinterMonitor _monitorPdfPrinter;

        public PilotPrinterDocumentTracker(IDocumentQueue documentQueue, IDialogService dialogService, IPilotStorage pilotStorage, IExtensionsService extensionService, IPublishListener publishListener, IExclusiveAccessController exclusiveAccessController)
            :base(documentQueue, extensionService)
        {
            _dialogService = dialogService;
            _pilotStorage = pilotStorage;
            _publishListener = publishListener;
            _tmpPrinterOutputFolderPath = SpecialDirectoryProvider.CommonApplicationPrinterFolder;
        }

        public void CreatePrintersMonitor(IExclusiveAccessController exclusiveAccessController, IApplicationSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.PrinterOutputFolder))
            {
                _tmpPrinterOutputFolderPath = settings.PrinterOutputFolder;
            }

            // Without the folder, no monitor is created at all. The error is shown later on the
            // dispatcher at Loaded priority, so the UI can be up by then.
            if (!Directory.Exists(_tmpPrinterOutputFolderPath))
            {
                var errorMessage = string.Format(Resources.CommonPrinterDirectoryDoesntExist, _tmpPrinterOutputFolderPath);
                Application.Current.Dispatcher.RunAsync(() => _dialogService?.ShowError(errorMessage), DispatcherPriority.Loaded);
                return;
            }

            if (IsPrinterInstalledWindows("Pilot XPS"))
            {
                _monitorXpsPrinter = new PilotXpsPrinterMonitor(exclusiveAccessController, _tmpPrinterOutputFolderPath);
                _monitorXpsPrinter.PrintCompleted += OnPrintXPSCompleted;
                _monitorXpsPrinter.PrinterEventFired += OnPrinterEventFired;
            }

            // A null setting falls back to "Pilot PDF"; an empty string is used as given.
            var pdfPrinterName = settings.PilotPdfPrinterName ?? "Pilot PDF";

            if (IsPrinterInstalledWindows(pdfPrinterName))
            {
                _monitorPdfPrinter = new PilotPdfPrinterMonitor(exclusiveAccessController, _tmpPrinterOutputFolderPath, pdfPrinterName);
                _monitorPdfPrinter.PrintCompleted += OnPrintPdfCompleted;
                _monitorPdfPrinter.PrinterEventFired += OnPrinterEventFired;
            }
        }

        /// <summary>
        /// Compares queue names on the local print server, ignoring case.
        /// </summary>
        public static bool IsPrinterInstalledWindows(string printerName)
        {
            using (var printServer = new LocalPrintServer())
            {
                return printServer.GetPrintQueues().Any(queue => queue.Name.Equals(printerName, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Printed output exists only in the printer folder, so the base tracker is told to remove
        /// it when the import is cancelled.
        /// </summary>
        protected override bool DeleteFileIfImportCancelled => true;

        protected override AutoimportSource AutoimportSource => AutoimportSource.Printer;

        private void OnPrintXPSCompleted(object sender, PrintCompletedEventArgs e)
        {
            // Jobs that complete while the tracker is not started are ignored and their output is
            // left in the folder.
            if (!_started)
            {
                return;
            }

            var tmpfile = Path.Combine(_tmpPrinterOutputFolderPath, "tmp.xps");

            // The XPS output is checked for validity, waiting up to about two seconds. The PDF
            // handler checks only the error flag.
            if (e.CompletedWithError || !IsValidXps(tmpfile))
            {
                LogManager.GetLogger(GetType()).Info("Autoimport failed because " + tmpfile + " is not valid XPS.");
                _publishListener.OnError();
                return;
            }

            // Renaming happens before the next job can overwrite the fixed tmp.xps name.
            var newFilePath = RenameFileAfterPrint(tmpfile, e.Info.Document);
            var sourceFilePath = DetectSourceFileAfterPrint(e.Info.Document);

            AddFile(newFilePath, sourceFilePath);
        }

        private void OnPrintPdfCompleted(object sender, PrintCompletedEventArgs e)
        {
            if (!_started)
            {
                return;
            }

            var tmpfile = Path.Combine(_tmpPrinterOutputFolderPath, "tmp.pdf");

            if (e.CompletedWithError)
            {
                LogManager.GetLogger(GetType()).Info("Autoimport " + tmpfile + " failed.");
                _publishListener.OnError();
                return;
            }

            var newFilePath = RenameFileAfterPrint(tmpfile, e.Info.Document);
            var sourceFilePath = DetectSourceFileAfterPrint(e.Info.Document);

            AddFile(newFilePath, sourceFilePath);
        }

        /// <summary>
        /// Yields the matched path, or an empty string when nothing matched or the lookup threw, so
        /// a failed guess never stops the import.
        /// </summary>
        private string DetectSourceFileAfterPrint(string document)
        {
            try
            {
                var detectSourceFile = new DetectSourceFile();
                string sourceFilePath;
                detectSourceFile.SearchPrintedFileName(document, _pilotStorage.OpenedFilesMonitor.GetOpenedFileNames(), out sourceFilePath);
                return sourceFilePath;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The name is made unique in the output folder with the temp file's extension. If the move
        /// fails, the file is copied instead and the temp file stays in place.
        /// </summary>
        private string RenameFileAfterPrint(string tmpfile, string docName)
        {
            var newFilepath = IoUtils.GetSafeFileName(GenerateNewFileName(docName), _tmpPrinterOutputFolderPath, Path.GetExtension(tmpfile));

            try
            {
                File.Move(tmpfile, newFilepath);
            }
            catch
            {
                File.Copy(tmpfile, newFilepath);
            }

            return newFilepath;
        }

        public string GenerateNewFileName(string docName)
        {
            var name = string.Empty;

            try
            {
                // An exception here is not caught: the finally block runs, but the exception still
                // propagates to the caller.
                name = IoUtils.GetValidFileName(Path.GetFileName(IoUtils.GetValidFilePath(docName)));
            }
            finally
            {
                // An empty cleaned name becomes a 14-digit local timestamp, and the original
                // document name is logged.
                if (string.IsNullOrEmpty(name))
                {
                    name = DateTime.Now.ToString("yyyyMMddHHmmss");
                    LogManager.GetLogger(GetType()).Info("Incorrect document name. New name - \"" + name + "\". Old value: docName - \"" + docName + "\" ");
                }
            }

            return name;
        }

        /// <summary>
        /// Последние версии Win 10 работают заметно медленнее, поэтому используется алгоритм ожидания
        /// до 2 секунд готовности файла
        /// </summary>
        private bool IsValidXps(string filepath)
        {
            // Up to 100 attempts 20 ms apart, about 2 seconds in all. Any exception while opening
            // or reading counts as not ready yet, and false is returned only after the last
            // attempt.
            var delay = TimeSpan.FromMilliseconds(20);

            for (var i = 100; i > 0; i--)
            {
                try
                {
                    using (var docStream = File.Open(filepath, FileMode.Open))
                        return XpsTools.IsValidXps(docStream);
                }
                catch (Exception)
                {
                    Thread.Sleep(delay);
                }
            }

            return false;
        }

        protected override bool Handle(string filePath, string sourceFilePath)
        {
            // The base handling runs only when the publish listener does not take the file.
            return _publishListener.Handle(filePath, sourceFilePath) || base.Handle(filePath, sourceFilePath);
        }

        /// <summary>
        /// Every printer event, not only completion, is passed on as a change notice.
        /// </summary>
        private void OnPrinterEventFired(object sender, PrinterEventArgs e)
        {
            _publishListener.OnChanged();
        }

        public void Dispose()
        {
            _monitorXpsPrinter?.Terminate();
            _monitorPdfPrinter?.Terminate();
        }
    }
}
