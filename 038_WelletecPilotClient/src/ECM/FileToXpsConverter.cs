/*
 * Turns a file into an XPS file on disk and returns its path. XPS-like files are copied to a
 * unique temp name synchronously, and images are rendered on a background task. Anything else is
 * printed through the shell PrintTo verb to the Pilot XPS printer while the exclusive-access
 * controller is held. For a print, the worker thread stores a PrintJob in _currentJob and blocks
 * until IPublishListener callbacks arrive: OnChanged signals that the printer responded, then
 * Handle or OnError completes the job. _currentJob is shared between that worker and those
 * callbacks, and IsConverting reports whether a job is pending.
 */
using Welletec.Pilot.Client.Properties;
using log4net;
using Pri.LongPath;
using System;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Tools;
using System.Diagnostics;

namespace Welletec.Pilot.Client.ECM
{
    public class FileToXpsConverter : IPublishListener, IFileToXpsConverter
    {
        private readonly IExclusiveAccessController _exclusiveAccessController;
        private static readonly TimeSpan PrintTimeout = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan PrinterEventTimeout = TimeSpan.FromMinutes(2);
        private PrintJob _currentJob;
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(FileToXpsConverter));

        public FileToXpsConverter(IExclusiveAccessController exclusiveAccessController)
        {
            _exclusiveAccessController = exclusiveAccessController;
        }

        /// <summary>
        /// Pairs two wait handles for one print: PrintCompleted is set once, on success or on
        /// error, while PriterEvent stays set after the first printer event, so later events change
        /// nothing.
        /// </summary>
        private class PrintJob : IDisposable
        {
            public PrintJob()
            {
                PrintCompleted = new AutoResetEvent(false);
                PriterEvent = new ManualResetEvent(false);
            }

            public AutoResetEvent PrintCompleted { get; }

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

        public bool IsConverting()
        {
            return _currentJob != null;
        }

        public Task<string> ConvertToXps(string filePath, CancellationToken cancellationToken)
        {
            if (FileExtensionHelper.IsXpsAlike(filePath))
            {
                var newFileName = string.Format("converted{0}.xps", Guid.NewGuid());
                var newFilePath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), newFileName);
                // Both temp names built here end in .xps, which GetUnusedFileName needs so it can
                // place its counter.
                newFilePath = GetUnusedFileName(newFilePath);
                File.Copy(filePath, newFilePath);
                return Task.FromResult(newFilePath);
            }

            if (FileExtensionHelper.IsGraphicFile(filePath))
            {
                return Task<string>.Factory.StartNew(() =>
                {
                    var newFileName = string.Format("converted{0}.xps", Guid.NewGuid());
                    var newFilePath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), newFileName);
                    newFilePath = GetUnusedFileName(newFilePath);
                    var converter = new XpsConstructor();
                    converter.CreateXpsFromImage(newFilePath, filePath);
                    return newFilePath;
                }, cancellationToken);
            }

            // This check runs on the caller's thread, so an unavailable printer throws
            // synchronously instead of faulting the returned task.
            if (!CheckPilotXpsAvailable())
            {
                throw new PilotException("Pilot-XPS printer is not available");
            }
            // The cancellation token only stops the task before it starts; the waits below do not
            // observe it.
            return Task<string>.Factory.StartNew(() =>
            {
                if (!_exclusiveAccessController.Acquire())
                {
                    throw new PilotException("Pilot-XPS printer is busy");
                }

                var job = new PrintJob();
                _currentJob = job;
                try
                {
                    SendToPrinter(filePath);
                    // The printer must report activity within 2 minutes, and the print must then
                    // finish within a further 10 minutes.
                    if (!job.PriterEvent.WaitOne(PrinterEventTimeout))
                    {
                        throw new PilotException(Resources.ApplicationPrintNotResponding);
                    }
                    if (!job.PrintCompleted.WaitOne(PrintTimeout))
                    {
                        throw new PilotException("Print exceeded timeout");
                    }
                    if (job.CompletedWithError)
                    {
                        throw new PilotException(Resources.PublishError);
                    }
                    return job.ResultFilePath;
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to print doc " + filePath, e);
                    // On success the Handle callback clears _currentJob; on any failure it is
                    // cleared here, so IsConverting returns false.
                    _currentJob = null;
                    throw;
                }
                finally
                {
                    // Release runs on every path after a successful Acquire, including timeouts
                    // and print errors.
                    _exclusiveAccessController.Release();
                }
            }, cancellationToken);
        }

        bool IPublishListener.Handle(string filePath, string sourceFilePath)
        {
            if (_currentJob == null)
            {
                return false;
            }

            // Returning true tells the tracker that the printed file belongs to this conversion,
            // so it is not auto-imported.
            _currentJob.OnPrintCompleted(filePath);
            _currentJob = null;

            return true;
        }

        void IPublishListener.OnError()
        {
            if (_currentJob == null)
            {
                return;
            }

            _currentJob.OnPrintError();
            _currentJob = null;
        }

        void IPublishListener.OnChanged()
        {
            _currentJob?.OnPrinterEvent();
        }

        private Process SendToPrinter(string filePath)
        {
            // The application associated with the file prints it, with the printer name as its
            // argument and no visible window.
            var process = new ProcessStartInfo(filePath)
            {
                Arguments = "\"Pilot XPS\"",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = true,
                Verb = "PrintTo"
            };
            return Process.Start(process);
        }

        private bool CheckPilotXpsAvailable()
        {
            using (var server = new LocalPrintServer())
            {
                // The queue is matched by its exact full name on the local print server.
                var xpsPrinterQueue = server.GetPrintQueues().FirstOrDefault(x => x.FullName == "Pilot XPS");
                return xpsPrinterQueue != null;
            }
        }

        private static string GetUnusedFileName(string fileName)
        {
            int i = 0;
            var result = fileName;
            while (File.Exists(result))
            {
                // The counter is inserted into the original name each time, so converted{guid}.xps
                // becomes converted{guid}1.xps, then converted{guid}2.xps, until no file with that
                // name exists.
                result = fileName.Insert(fileName.IndexOf(".xps", StringComparison.Ordinal), (++i).ToString());
            }
            return result;
        }
    }
}
