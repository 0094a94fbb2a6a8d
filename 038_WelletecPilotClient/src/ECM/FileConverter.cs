/*
 * Produces an XPS or PDF copy of a file in the temp directory: files already in the target format
 * are copied, images are rendered directly, and anything else is printed to a virtual printer
 * through the shell PrintTo verb. A printed conversion runs on a task that registers a PrintJob in
 * _currentJob and blocks on its events, while the IPublishListener methods complete that job. The
 * task needs a printer event within two minutes, then a result or an error within ten. The
 * exclusive access controller lets one printed conversion run at a time.
 */
using Welletec.Pilot.Client.AutoImport.DocumentTrackers;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Pdf;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Tools;
using log4net;
using Pri.LongPath;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace Welletec.Pilot.Client.ECM
{
    public class FileConverter : IPublishListener, IFileConverter
    {
        /// <summary>
        /// Hand-off between the waiting task and the listener callbacks; each result is stored
        /// before its event is set, so the waiter reads it after waking.
        /// </summary>
        private class PrintJob : IDisposable
        {
            public PrintJob()
            {
                PrintCompleted = new AutoResetEvent(false);
                PriterEvent = new ManualResetEvent(false);
            }

            public AutoResetEvent PrintCompleted { get; }

            /// <summary>
            /// Set by the first printer change notification; as a manual-reset event it stays set
            /// once signalled.
            /// </summary>
            public ManualResetEvent PriterEvent { get; }

            public string ResultFilePath { get; private set; }

            public bool CompletedWithError { get; private set; }            
            
            public void OnPrintCompleted(string resultFilePath)
            {
                ResultFilePath = resultFilePath;
                PrintCompleted.Set();
            }

            public void OnPrintError()
            {
                CompletedWithError = true;
                PrintCompleted.Set();
            }

            public void OnPrinterEvent()
            {
                PriterEvent.Set();
            }

            public void Dispose()
            {
                PrintCompleted.Dispose();
                PriterEvent.Dispose();
            }
        }

        /// <summary>
        /// Counted after the printer event, so a printed conversion can wait up to twelve minutes
        /// in all.
        /// </summary>
        private static readonly TimeSpan PrintTimeout = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan PrinterEventTimeout = TimeSpan.FromMinutes(2);
        private static readonly ILog _logger = LogManager.GetLogger(typeof(FileConverter));
        private readonly IExclusiveAccessController _exclusiveAccessController;
        /// <summary>
        /// The job awaiting listener callbacks, or null when no printed conversion is pending;
        /// Handle and OnError clear it after completing the job.
        /// </summary>
        private PrintJob _currentJob;
        private IApplicationSettingsProvider _settingsProvider;

        public FileConverter(IExclusiveAccessController exclusiveAccessController, IApplicationSettingsProvider settingsProvider)
        {
            _exclusiveAccessController = exclusiveAccessController;
            _settingsProvider = settingsProvider;
        }

        public bool IsConverting()
        {
            return _currentJob != null;
        }

        public Task<string> ConvertToXpsAsync(string filePath, CancellationToken cancellationToken)
        {
            // A file already in XPS form is copied under a fresh name synchronously and returned
            // as a completed task.
            if (FileExtensionHelper.IsXpsAlike(filePath))
            {
                string xpsFileName = $"converted{Guid.NewGuid()}.xps";
                string xpsFilePath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), xpsFileName);
                xpsFilePath = GetUnusedFileName(xpsFilePath);
                File.Copy(filePath, xpsFilePath);
                return Task.FromResult(xpsFilePath);
            }
            // Images become XPS on a worker thread without using the printer.
            if (FileExtensionHelper.IsGraphicFile(filePath))
            {
                return Task.Factory.StartNew(() =>
                {
                    string xpsFileName = $"converted{Guid.NewGuid()}.xps";
                    var xpsFilePath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), xpsFileName);
                    xpsFilePath = GetUnusedFileName(xpsFilePath);
                    new XpsConstructor().CreateXpsFromImage(xpsFilePath, filePath);
                    return xpsFilePath;
                }, cancellationToken);
            }
            // Checked before the task starts, so a missing printer throws straight to the caller
            // rather than through the task.
            if (!PilotPrinterDocumentTracker.IsPrinterInstalledWindows("Pilot XPS"))
                throw new PilotException(@"Pilot-XPS printer is not available");
            // The token only stops a task that has not started yet; the waits inside do not
            // observe it.
            return Task.Factory.StartNew(() =>
            {
                // Acquire comes before the try, so finally releases only a controller this task
                // holds.
                if (!_exclusiveAccessController.Acquire())
                    throw new PilotException(@"Pilot-XPS printer is busy");
                var job = new PrintJob();
                // Registered before printing starts so that listener callbacks find it.
                _currentJob = job;
                try
                {
                    SendToXpsPrinter(filePath);

                    // No printer activity within two minutes is reported as the printing
                    // application not responding.
                    if (!job.PriterEvent.WaitOne(PrinterEventTimeout))
                        throw new PilotException(Resources.ApplicationPrintNotResponding);

                    if (!job.PrintCompleted.WaitOne(PrintTimeout))
                        throw new PilotException(@"Print exceeded timeout");

                    if (job.CompletedWithError)
                        throw new PilotException(Resources.PublishError);

                    return job.ResultFilePath;
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to print doc " + filePath, e);
                    // Clearing the job makes callbacks that arrive after a failure or timeout do
                    // nothing.
                    _currentJob = null;
                    throw;
                }
                finally
                {
                    _exclusiveAccessController.Release();
                }
            }, cancellationToken);
        }

        public Task<string> ConvertToDocumentAsync(string filePath, CancellationToken cancellationToken)
        {
            // The printer name comes from settings, or the default when empty; if that printer is
            // not installed, conversion falls back to XPS.
            string printerName = !string.IsNullOrEmpty(_settingsProvider.Settings.PilotPdfPrinterName)
                ? _settingsProvider.Settings.PilotPdfPrinterName : "Pilot PDF";
            if (!PilotPrinterDocumentTracker.IsPrinterInstalledWindows(printerName))
                return ConvertToXpsAsync(filePath, cancellationToken);

            return ConvertToPdfAsync(filePath, printerName, cancellationToken);
        }
        
        /// <summary>
        /// Works like ConvertToXpsAsync but writes PDF to the given printer; ConvertToDocumentAsync
        /// checks that printer is installed before calling this.
        /// </summary>
        public Task<string> ConvertToPdfAsync(string filePath, string pilotPdfPrinterName, CancellationToken cancellationToken)
        {
            if (FileExtensionHelper.IsPdfAlike(filePath))
            {
                string xpsFileName = $"converted{Guid.NewGuid()}.pdf";
                string xpsFilePath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), xpsFileName);
                xpsFilePath = GetUnusedFileName(xpsFilePath);
                File.Copy(filePath, xpsFilePath);
                return Task.FromResult(xpsFilePath);
            }
            if (FileExtensionHelper.IsGraphicFile(filePath))
            {
                return Task.Factory.StartNew(() =>
                {
                    string xpsFileName = $"converted{Guid.NewGuid()}.pdf";
                    var xpsFilePath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), xpsFileName);
                    xpsFilePath = GetUnusedFileName(xpsFilePath);
                    new PdfAConstructor().CreatePdfFromImage(xpsFilePath, filePath);
                    return xpsFilePath;
                }, cancellationToken);
            }
            return Task.Factory.StartNew(() =>
            {
                if (!_exclusiveAccessController.Acquire())
                    throw new PilotException(@"Pilot-PDF printer is busy");
                var job = new PrintJob();
                _currentJob = job;
                try
                {
                    SendToPrinter(filePath, pilotPdfPrinterName);

                    if (!job.PriterEvent.WaitOne(PrinterEventTimeout))
                        throw new PilotException(Resources.ApplicationPrintNotResponding);

                    if (!job.PrintCompleted.WaitOne(PrintTimeout))
                        throw new PilotException(@"Print exceeded timeout");

                    if (job.CompletedWithError)
                        throw new PilotException(Resources.PublishError);

                    return job.ResultFilePath;
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to print doc " + filePath, e);
                    _currentJob = null;
                    throw;
                }
                finally
                {
                    _exclusiveAccessController.Release();
                }
            }, cancellationToken);
        }

        bool IPublishListener.Handle(string filePath, string sourceFilePath)
        {
            // Returns false when no conversion is waiting; otherwise hands the published path to
            // the job and detaches it, so a later publication returns false.
            if (_currentJob == null) return false;
            _currentJob.OnPrintCompleted(filePath);
            _currentJob = null;
            return true;
        }

        void IPublishListener.OnError()
        {
            // Ignored when nothing is pending; otherwise the waiting task wakes and throws the
            // publish error.
            if (_currentJob == null) return;
            _currentJob.OnPrintError();
            _currentJob = null;
        }

        void IPublishListener.OnChanged()
        {
            // Any printer change counts as the printer event the waiting task needs before its
            // ten-minute wait.
            _currentJob?.OnPrinterEvent();
        }

        private System.Diagnostics.Process SendToXpsPrinter(string filePath)
        {
            return SendToPrinter(filePath, "Pilot XPS");
        }

        private System.Diagnostics.Process SendToPrinter(string filePath, string printerName)
        {
            // The shell opens the file with the application registered for its PrintTo verb and
            // passes it the quoted printer name, so printing relies on that application supporting
            // PrintTo.
            var psi = new System.Diagnostics.ProcessStartInfo(filePath)
            {
                Arguments = "\"" + printerName + "\"",
                CreateNoWindow = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                UseShellExecute = true,
                Verb = "PrintTo"
            };
            return System.Diagnostics.Process.Start(psi);
        }

        private static string GetUnusedFileName(string fileName)
        {
            var counter = 0;
            var target = fileName;
            while (File.Exists(target))
                target = fileName.Insert(fileName.IndexOf(".xps", StringComparison.Ordinal), (++counter).ToString());
            return target;
        }
    }
}
