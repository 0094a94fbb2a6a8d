/*
 * Feeds documents printed to the Pilot XPS virtual printer into auto-import. A
 * PilotXpsPrinterMonitor, created only when the shared printer folder exists, raises a completion
 * event. The handler waits for the fixed tmp.xps output to become a readable, valid XPS and moves
 * it to a name derived from the printed document's title. It then guesses the source file among
 * the files the storage reports as opened and passes both paths to AddFile. Handle offers each
 * file to the publish listener before the base import, and printer events and failures go to that
 * listener too, which is how a pending FileToXpsConverter job gets its result.
 */
using System;
using System.IO;
using System.Threading;
using Welletec.Pilot.Client.ECM;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.XpsRender.Tools;
using log4net;
using Welletec.Pilot.Controls;
using Welletec.Pilot.VisualElements.Tools;
using System.Windows;
using System.Windows.Threading;

namespace Welletec.Pilot.Client.AutoImport.DocumentTrackers
{
    class PilotXpsPrinterDocumentTracker : FileDocumentTracker, IDisposable
    {
        private readonly IDialogService _dialogService;
        private readonly IPilotStorage _pilotStorage;
        private readonly IPublishListener _publishListener;
        /// <summary>
        /// Null when the printer folder was missing at construction, so Dispose has to use a
        /// null-conditional call.
        /// </summary>
        private readonly PilotXpsPrinterMonitor _monitor;

        public PilotXpsPrinterDocumentTracker(IDocumentQueue documentQueue, IDialogService dialogService, IPilotStorage pilotStorage, IExtensionsService extensionService, IPublishListener publishListener, IExclusiveAccessController exclusiveAccessController) : base(documentQueue, extensionService)
        {
            _dialogService = dialogService;
            _pilotStorage = pilotStorage;
            _publishListener = publishListener;
            if (!Directory.Exists(SpecialDirectoryProvider.CommonApplicationPrinterFolder))
            {
                var errorMessage = string.Format(Resources.CommonPrinterDirectoryDoesntExist, SpecialDirectoryProvider.CommonApplicationPrinterFolder);
                // The error dialog is queued on the UI dispatcher at Loaded priority, so the
                // constructor does not wait for it; returning here leaves the tracker without a
                // monitor or event subscriptions.
                Application.Current.Dispatcher.RunAsync(() => _dialogService.ShowError(errorMessage), DispatcherPriority.Loaded);
                return;
            }
            _monitor = new PilotXpsPrinterMonitor(exclusiveAccessController);
            _monitor.PrintCompleted += OnPrintCompleted;
            _monitor.PrinterEventFired += OnPrinterEventFired;
        }

        protected override bool DeleteFileIfImportCancelled => true;

        protected override AutoimportSource AutoimportSource => AutoimportSource.XpsPrinter;

        private void OnPrintCompleted(object sender, PrintCompletedEventArgs e)
        {
            // Completions that arrive while _started is false are dropped without notifying the
            // listener.
            if (!_started)
            {
                return;
            }
            var tmpfile = Path.Combine(SpecialDirectoryProvider.CommonApplicationPrinterFolder, "tmp.xps");

            // A printer error, or an output that never validates, is reported through OnError,
            // which fails any pending conversion job instead of importing the file.
            if (e.CompletedWithError || !IsValidXps(tmpfile))
            {
                var logger = LogManager.GetLogger(GetType());
                logger.Info("Autoimport failed because " + tmpfile + " is not valid XPS");
                _publishListener.OnError();
                return;
            }

            var filePath = RenameFileAfterPrint(tmpfile, e.Info.Document);
            var sourceFilePath = DetectSourceFileAfterPrint(e.Info.Document);
            AddFile(filePath, sourceFilePath);
        }

        private string DetectSourceFileAfterPrint(string document)
        {
            try
            {
                var alrf = new DetectSourceFile();
                string fileName;
                alrf.SearchPrintedFileName(document, _pilotStorage.OpenedFilesMonitor.GetOpenedFileNames(), out fileName);
                return fileName;
            }
            catch
            {
                return string.Empty;
            }
        }

        private string RenameFileAfterPrint(string tmpfile, string docName)
        {
            var filePath = IoUtils.GetSafeFileName(GenerateNewFileName(docName), SpecialDirectoryProvider.CommonApplicationPrinterFolder, ".xps");
            try
            {
                File.Move(tmpfile, filePath);
            }
            catch
            {
                // If the move fails, the output is copied instead, leaving tmp.xps in place.
                File.Copy(tmpfile, filePath);
            }

            return filePath;
        }

        public string GenerateNewFileName(string docName)
        {
            string fileName = string.Empty;
            try
            {
                // Any exception still propagates after the finally block; the 14-digit timestamp
                // fallback is returned only when these calls yield null or an empty string.
                fileName = IoUtils.GetValidFileName(Path.GetFileName(IoUtils.GetValidFilePath(docName)));
            }
            finally
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = DateTime.Now.ToString("yyyyMMddHHmmss");

                    var logger = LogManager.GetLogger(GetType());
                    logger.Info("Incorrect document name. New name - \"" + fileName + "\". Old value: docName - \"" + docName + "\" ");
                }
            }

            return fileName;
        }

        private bool IsValidXps(string filepath)
        {
            var waitTime = TimeSpan.FromMilliseconds(20);
            // Up to 100 attempts 20 ms apart, about two seconds of waiting in all; any exception,
            // such as the file still being held open, triggers another try, and false comes back
            // after the last one.
            for (var i = 100; i > 0; i--)
            {
                try
                {
                    using (var fs = File.Open(filepath, FileMode.Open))
                    {
                        return XpsTools.IsValidXps(fs);
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(waitTime);
                }
            }
            return false;
        }

        protected override bool Handle(string filePath, string sourceFilePath)
        {
            // The short-circuit order matters: when the listener claims the file, the base import
            // is skipped.
            return _publishListener.Handle(filePath, sourceFilePath) || base.Handle(filePath, sourceFilePath);
        }

        private void OnPrinterEventFired(object sender, PrinterEventArgs e)
        {
            _publishListener.OnChanged();
        }

        public void Dispose()
        {
            _monitor?.Terminate();
        }
    }
}
