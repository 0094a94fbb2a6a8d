using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.Common;
using log4net;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint
{
    /// <summary>
    /// Prints the documents of the batch list one after another, each with its own printer and
    /// settings, in the order of their priority, and reports the progress.
    /// </summary>
    public class BatchPrintExecutor : IBatchPrintProgressUpdater
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BatchPrintExecutor));

        private readonly IExceptionListener _exceptionListener;
        private IBatchPrintHost _batchPrintHost;
        private bool _isCanceled;

        public event EventHandler<BatchPrintDialogViewModel.BatchPrintProgressEventArgs> DocPrintedHandler;
        public event EventHandler PrintingStartedHandler;
        public event EventHandler PrintingFinishedHandler;

        public BatchPrintExecutor(IExceptionListener exceptionListener)
        {
            _exceptionListener = exceptionListener;
        }

        public void SetBatchPrintHost(IBatchPrintHost batchPrintHost)
        {
            _batchPrintHost = batchPrintHost;
        }

        public void UpdateProgress(int totalDocsCount, int printedDocsCount)
        {
            DocPrintedHandler?.Invoke(this, new BatchPrintDialogViewModel.BatchPrintProgressEventArgs
            {
                TotalDocsCount = totalDocsCount,
                PrintedDocsCount = printedDocsCount
            });
        }

        /// <summary>
        /// Runs on the caller's (UI) thread between the awaits; a document that fails is marked with
        /// its error and the next one goes on.
        /// </summary>
        public async void StartPrintingAsync(IList<BatchPrintDisplayParam> documents)
        {
            _isCanceled = false;
            var queue = documents.Where(d => !d.IsPrinted && d.PrintUserControlModel.CurrentPrintQueue != null)
                .OrderBy(d => d.Priority).ToList();
            PrintingStartedHandler?.Invoke(this, EventArgs.Empty);
            try
            {
                queue.ForEach(d => d.SetInQueue());
                foreach (var document in queue)
                {
                    if (_isCanceled || _batchPrintHost != null && !_batchPrintHost.IsWorking)
                        break;

                    try
                    {
                        await document.PrintAsync();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }

                    UpdateProgress(documents.Count, documents.Count(d => d.IsPrinted));
                }
            }
            catch (Exception e)
            {
                _exceptionListener.HandleError(e);
            }
            finally
            {
                foreach (var document in queue.Where(d => !d.IsPrinted && d.Status == LocalizationResources.InQueue))
                {
                    document.Status = string.Empty;
                }
                PrintingFinishedHandler?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The document being sent is finished; the following ones are not sent.
        /// </summary>
        public void Cancel()
        {
            _isCanceled = true;
        }
    }
}
