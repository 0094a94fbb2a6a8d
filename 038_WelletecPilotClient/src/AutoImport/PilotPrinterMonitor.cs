/*
 * Extends the print-status monitor so a job is reported only once its output is ready. After the
 * base handling, the printer's temporary file must exist, exclusive access must be acquired, and
 * the file must become non-empty and open for reading. Only then is PrintCompleted raised, at most
 * once for consecutive reports of the same job id.
 */
using System;
using System.IO;
using System.Threading;

namespace Welletec.Pilot.Client.AutoImport
{
    internal class PilotPrinterMonitor : PrinterMonitor
    {

        private string _printerTmpFilePath;
        private readonly IExclusiveAccessController _exclusiveAccessController;

        public event EventHandler<PrintCompletedEventArgs> PrintCompleted;

        public PilotPrinterMonitor(string printerName, string printerTmpFileName, IExclusiveAccessController exclusiveAccessController, string printedFolderPath) : base(printerName)
        {
            // One fixed temporary file in the printed folder serves every job of this printer.
            _printerTmpFilePath = Path.Combine(printedFolderPath, printerTmpFileName);
            _exclusiveAccessController = exclusiveAccessController;
        }

        protected override void OnPrintStatusCompleted(PrintJobInfo jobInfo)
        {
            // The wait that follows can block this thread for up to two seconds on empty output,
            // and longer while the file cannot be opened.
            base.OnPrintStatusCompleted(jobInfo);

            if (!WaitForPrintCompleted(jobInfo))
            {
                return;
            }

            OnPrintCompleted(jobInfo);
        }

        private bool WaitForPrintCompleted(PrintJobInfo jobInfo)
        {
            if (!File.Exists(_printerTmpFilePath))
            {
                return false;
            }

            // A failed Acquire returns before the try, so Release in the finally runs only after a
            // successful Acquire.
            if (!_exclusiveAccessController.Acquire())
            {
                return false;
            }

            try
            {
                var _checkPeriod = TimeSpan.FromMilliseconds(1);
                // As the printer document tracker waits for the output, about 2 seconds.
                var emptyDeadline = DateTime.UtcNow + TimeSpan.FromSeconds(2);
                while (true)
                {
                    try
                    {
                        if (jobInfo == null)
                        {
                            return false;
                        }

                        var fi = new FileInfo(_printerTmpFilePath);
                        // An empty file means the printer is still writing, so the loop polls
                        // every millisecond; still empty after the deadline, the job wrote nothing
                        // (it failed or was cancelled).
                        if (fi.Length == 0)
                        {
                            if (DateTime.UtcNow > emptyDeadline)
                            {
                                return false;
                            }
                            Thread.Sleep(_checkPeriod);
                            continue;
                        }

                        // The open fails while another handle denies read sharing. The generic
                        // catch then retries every millisecond, with no deadline.
                        using (File.Open(_printerTmpFilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
                        {
                            return true;
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        // A file removed during the wait ends it with false.
                        return false;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(_checkPeriod);
                    }
                }
            }
            finally
            {
                _exclusiveAccessController.Release();
            }
        }

        private void OnPrintCompleted(PrintJobInfo info)
        {
            // A job id equal to the last raised one is skipped. Two completions for job 7 in a row
            // raise one event, while 7, 8, 7 raises three.
            if (_lastCompletedJobId == info.Id)
            {
                return;
            }
            // CompletedWithError is always false from this monitor.
            PrintCompleted?.Invoke(this, new PrintCompletedEventArgs(info, false));
            _lastCompletedJobId = info.Id;
        }
    }
}
