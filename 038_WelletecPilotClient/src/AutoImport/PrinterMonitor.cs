/*
 * Watches one Windows printer for job changes on a background thread that the constructor starts.
 * The thread opens the printer, registers for spooler change notifications and blocks until one is
 * signalled. Each notification is read into an array of entries, turned into a combined status and
 * a fresh snapshot of jobs, and compared with the previous snapshot in _jobInfos. Jobs judged
 * finished go to the OnPrintStatusCompleted hook, and a non-None status is raised through
 * PrinterEventFired. Terminate only sets a flag, which the loop and HandleNotification check each
 * time the wait returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using Welletec.Pilot.Client.WinAPI;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Win32.SafeHandles;
using log4net;

namespace Welletec.Pilot.Client.AutoImport
{
    public class PrinterMonitor
    {
        /// <summary>
        /// Passed as the change filter to FindFirstPrinterChangeNotification, so job-related
        /// changes wake the wait.
        /// </summary>
        private const int PrinterChangeJob = 0xFF00;
        /// <summary>
        /// Compared with entry Field values in FillJobInfos to pick out the user-name entry.
        /// </summary>
        private const int JobNotifyFieldUserName = 0x03;

        /// <summary>
        /// Bits of a job status word, tested in FindJobStatus in a fixed order of precedence.
        /// </summary>
        private const uint JobStatusPaused = 0x01;
        private const uint JobStatusError = 0x02;
        private const uint JobStatusDeleting = 0x04;
        private const uint JobStatusSpooling = 0x08;
        private const uint JobStatusPrinting = 0x10;
        private const uint JobStatusOffline = 0x20;
        private const uint JobStatusPaperOut = 0x40;
        private const uint JobStatusPrinted = 0x80;

        private string _printerName;
        private bool _isTerminated;
        protected volatile PrintJobInfo _currentJobInfo;
        /// <summary>
        /// The job snapshot from the last notification that had entries; it stays null until then.
        /// </summary>
        private List<PrintJobInfo> _jobInfos;
        protected uint _lastCompletedJobId;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PrinterMonitor));

        public event EventHandler<PrinterEventArgs> PrinterEventFired;

        public PrinterMonitor(string printerName)
        {
            _printerName = printerName;
            var worker = new Thread(Work)
            {
                IsBackground = true,
                Name = GetType().Name
            };
            worker.Start();
        }

        public void Terminate()
        {
            // The worker is blocked in WaitOne, so it sees this flag only after the next
            // notification arrives.
            _isTerminated = true;
        }

        private void Work()
        {
            // If the open fails the handle stays zero and the thread exits without registering.
            var printerHandle = OpenPrinter();
            if (printerHandle == IntPtr.Zero)
                return;
            var notifyOptions = new WinSpool.PRINTER_NOTIFY_OPTIONS();
            IntPtr findHandle = WinSpool.FindFirstPrinterChangeNotification(printerHandle,
                PrinterChangeJob,
                0, notifyOptions
            );

            if (findHandle != IntPtr.Zero)
            {
                // The event's own handle is swapped for the spooler's find handle, so WaitOne
                // waits on the printer. ownsHandle is false, so FindClosePrinterChangeNotification
                // closes that handle.
                var notifyEvent = new AutoResetEvent(false)
                {
                    SafeWaitHandle = new SafeWaitHandle(findHandle, false)
                };

                while (!_isTerminated)
                {
                    notifyEvent.WaitOne();
                    HandleNotification(findHandle);
                }

                WinSpool.FindClosePrinterChangeNotification(findHandle);
            }

            WinSpool.ClosePrinter(printerHandle);
        }

        private IntPtr OpenPrinter()
        {
            var printerHandle = IntPtr.Zero;
            var defaults = new WinSpool.PRINTER_DEFAULTS
            {
                DesiredAccess = WinSpool.PRINTER_ACCESS_USE
            };

            var opened = WinSpool.OpenPrinter(_printerName, ref printerHandle, defaults);
            // For this printer name only, a failed open is reported by handing the dispatcher a
            // delegate that throws, so the error surfaces outside this thread.
            if (!opened && _printerName.Equals("Pilot XPS"))
                Application.Current.Dispatcher.RunAsync(() => throw new InvalidOperationException($"{_printerName} printer not found or can not be accessed",
                    new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error())));

            return printerHandle;
        }

        private void HandleNotification(IntPtr findHandle)
        {
            // Checked before and after the fetch, so a wake-up after Terminate neither reads nor
            // raises anything.
            if (_isTerminated)
                return;

            int changeFlags;
            IntPtr pNotifyInfo;
            WinSpool.FindNextPrinterChangeNotification(findHandle, out changeFlags,
                new WinSpool.PRINTER_NOTIFY_OPTIONS(), out pNotifyInfo);

            if (_isTerminated)
                return;

            if (pNotifyInfo == IntPtr.Zero)
            {
                Logger.Info("Не распознали нотификацию принтера");
                OnPrinterEventFired(new PrinterEventArgs(PrintJobStatus.None));
                return;
            }

            try
            {
                var notifyInfoData = MarshalNotifyInfo(pNotifyInfo);

                var status = PrintJobStatus.None;
                // Each change flag adds its own bit, so one notification can carry several
                // statuses, for example New with Processing.
                if ((changeFlags & WinSpool.PRINTER_CHANGE_ADD_JOB) != 0)
                    status |= PrintJobStatus.New;
                if ((changeFlags & WinSpool.PRINTER_CHANGE_DELETE_JOB) != 0)
                    status |= PrintJobStatus.Completed;
                if ((changeFlags & WinSpool.PRINTER_CHANGE_SET_JOB) != 0)
                    status |= FindJobStatus(notifyInfoData);
                if ((changeFlags & WinSpool.PRINTER_CHANGE_WRITE_JOB) != 0)
                    status |= PrintJobStatus.Processing;

                // With no entries, the whole previous snapshot is treated as completed, the
                // snapshot is kept, and no event is raised.
                if (!notifyInfoData.Any())
                {
                    if (status.HasFlag(PrintJobStatus.Completed))
                        OnJobPrintStatusCompleted(_jobInfos);
                    return;
                }

                var jobInfos = FillJobInfos(notifyInfoData);

                if (status.HasFlag(PrintJobStatus.Completed) && _jobInfos != null)
                {
                    // Jobs in the previous snapshot but missing from this one count as completed.
                    // The comparison uses job ids.
                    var completedJobs = _jobInfos.Where(p => !jobInfos.Any(j => j.Id.Equals(p.Id))).ToList();
                    if (completedJobs.Any())
                        OnJobPrintStatusCompleted(completedJobs);
                }
                _jobInfos = jobInfos;

                // A job still present counts as completed when its status entry has the Printed
                // bit.
                foreach (var jobInfo in _jobInfos)
                {
                    if (FindJobStatus(notifyInfoData, jobInfo) == PrintJobStatus.Completed)
                        OnPrintStatusCompleted(jobInfo);
                }

                Logger.Info("Статус нотификации принтера " + status);
                if (status != PrintJobStatus.None && notifyInfoData.Any())
                    OnPrinterEventFired(new PrinterEventArgs(status));
            }
            finally
            {
                // Runs on every path after the pointer is known to be non-null, including the
                // early return for empty data.
                WinSpool.FreePrinterNotifyInfo(pNotifyInfo);
            }
        }

        private void OnJobPrintStatusCompleted(List<PrintJobInfo> jobInfos)
        {
            if (jobInfos == null)
                return;

            foreach (var jobInfo in jobInfos)
                OnPrintStatusCompleted(jobInfo);
        }

        /// <summary>
        /// Empty hook for derived classes; it is called on this monitor's worker thread.
        /// </summary>
        protected virtual void OnPrintStatusCompleted(PrintJobInfo jobInfo)
        {
        }

        private static WinSpool.PRINTER_NOTIFY_INFO_DATA[] MarshalNotifyInfo(IntPtr pNotifyInfo)
        {
            var info = (WinSpool.PRINTER_NOTIFY_INFO)Marshal.PtrToStructure(pNotifyInfo, typeof(WinSpool.PRINTER_NOTIFY_INFO));
            // Entries follow the header as a contiguous array starting at the aData field; each
            // step moves by one entry's marshalled size.
            var offset = pNotifyInfo + (long)Marshal.OffsetOf(typeof(WinSpool.PRINTER_NOTIFY_INFO), "aData");
            var data = new WinSpool.PRINTER_NOTIFY_INFO_DATA[info.Count];
            for (uint i = 0; i < info.Count; i++)
            {
                data[i] = (WinSpool.PRINTER_NOTIFY_INFO_DATA)Marshal.PtrToStructure((IntPtr)offset, typeof(WinSpool.PRINTER_NOTIFY_INFO_DATA));
                offset += Marshal.SizeOf(typeof(WinSpool.PRINTER_NOTIFY_INFO_DATA));
            }
            return data;
        }

        /// <summary>
        /// Without a job, the first status entry that sets any tested bit decides. Printed wins
        /// over all, then Deleting, then Spooling or Printing, then Error, Offline or PaperOut,
        /// then Paused. For example 0x90 (Printed and Printing) gives Completed and 0x12 (Printing
        /// and Error) gives Processing. An entry with none of these bits is skipped, and no match
        /// gives None.
        /// </summary>
        private PrintJobStatus FindJobStatus(WinSpool.PRINTER_NOTIFY_INFO_DATA[] data, PrintJobInfo printJobInfo = null)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i].Field == WinSpool.JOB_NOTIFY_FIELD_STATUS && (printJobInfo == null || data[i].Id.Equals(printJobInfo.Id)))
                {
                    var status = data[i].NotifyData.adwData[0];
                    if ((status & JobStatusPrinted) != 0)
                        return PrintJobStatus.Completed;
                    if ((status & JobStatusDeleting) != 0)
                        return PrintJobStatus.None;
                    if ((status & JobStatusSpooling) != 0 || (status & JobStatusPrinting) != 0)
                        return PrintJobStatus.Processing;
                    if ((status & JobStatusError) != 0 || (status & JobStatusOffline) != 0 ||
                        (status & JobStatusPaperOut) != 0)
                        return PrintJobStatus.Error;
                    if ((status & JobStatusPaused) != 0)
                        return PrintJobStatus.Paused;
                }
            }
            return PrintJobStatus.None;
        }

        private List<PrintJobInfo> FillJobInfos(WinSpool.PRINTER_NOTIFY_INFO_DATA[] data)
        {
            // Machine and user names carry over between entries, so a job takes the last values
            // seen before its document entry, or empty strings if none came before it.
            var documentName = string.Empty;
            var machineName = string.Empty;
            var userName = string.Empty;

            var jobInfos = new List<PrintJobInfo>();
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i].Field == WinSpool.JOB_NOTIFY_FIELD_MACHINE_NAME)
                {
                    machineName = DataValueString(data[i]);
                    continue;
                }
                if (data[i].Field == JobNotifyFieldUserName)
                {
                    userName = DataValueString(data[i]);
                    continue;
                }

                if (data[i].Field != WinSpool.JOB_NOTIFY_FIELD_DOCUMENT) continue;

                documentName = DataValueString(data[i]);

                var job = new PrintJobInfo(data[i].Id, machineName, userName, documentName);

                // When ids repeat, the first job read is kept and later ones are dropped.
                if(jobInfos.FirstOrDefault(p => p.Id.Equals(job.Id)) == null)
                    jobInfos.Add(job);
            }
            return jobInfos;
        }

        private string DataValueString(WinSpool.PRINTER_NOTIFY_INFO_DATA data)
        {
            // Reads the entry's buffer as a null-terminated ANSI string.
            return Marshal.PtrToStringAnsi(data.NotifyData.Data.pBuf);
        }

        /// <summary>
        /// Virtual so derived classes can intercept or replace raising the event. Handlers run on
        /// the worker thread.
        /// </summary>
        protected virtual void OnPrinterEventFired(PrinterEventArgs e)
        {
            if (PrinterEventFired != null)
                PrinterEventFired(this, e);
        }
    }
}
