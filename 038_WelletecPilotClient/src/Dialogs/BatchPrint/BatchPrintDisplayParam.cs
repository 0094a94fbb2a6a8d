using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Printer;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint
{
    /// <summary>
    /// One row of the batch print list: a document with its own print settings, its place in the
    /// queue and its print state.
    /// </summary>
    public class BatchPrintDisplayParam : PropertyChangedBase
    {
        private readonly IPriorityProvider _priorityProvider;
        private string _status;
        private bool _isPrinted;
        private bool _isPrinting;
        private bool _isCanceled;

        public BatchPrintDisplayParam(IDocumentSource doc, BatchPrintUserControlModel printUserControlModel, IPriorityProvider priorityProvider, IProjectionsRepository repository)
        {
            Doc = doc;
            PrintUserControlModel = printUserControlModel;
            _priorityProvider = priorityProvider;
            PrinterFullName = printUserControlModel.PrintSettings.PrinterFullName;
            printUserControlModel.UpdateSettings();
        }

        public IDocumentSource Doc { get; }

        public BatchPrintUserControlModel PrintUserControlModel { get; }

        public string Name => Doc.Object.Title;

        public int PageCount => Doc.PageCount;

        public IList<PaperSizeEx> PaperSizes => Doc.PaperSizes;

        public bool SupportsVectorPrinting => PrintUserControlModel.SupportsVectorPrinting;

        public string PrinterFullName { get; private set; }

        /// <summary>
        /// The paper formats of the pages to print, as "A4 x 3; A3 x 1".
        /// </summary>
        public string PageFormats => PrintUserControlModel.GetPageFormats(PaperSizes);

        /// <summary>
        /// The place in the print queue, from 1; it is also the job's priority in the spooler.
        /// </summary>
        public int Priority
        {
            get { return _priorityProvider.GetPriority(); }
            set
            {
                _priorityProvider.SetPriority(value);
                NotifyOfPropertyChange(nameof(Priority));
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                NotifyOfPropertyChange(nameof(Status));
            }
        }

        public bool IsPrinted
        {
            get { return _isPrinted; }
            set
            {
                _isPrinted = value;
                NotifyOfPropertyChange(nameof(IsPrinted));
            }
        }

        public bool IsPrinting
        {
            get { return _isPrinting; }
            private set
            {
                _isPrinting = value;
                NotifyOfPropertyChange(nameof(IsPrinting));
            }
        }

        /// <summary>
        /// The print ticket of the row's printer as it was last saved; the shared printer gets it back
        /// when the row is shown again.
        /// </summary>
        public MemoryStream PrintTicketXmlStream { get; private set; }

        /// <summary>
        /// The paper size of the first page to print (of the first page when none is chosen).
        /// </summary>
        public PaperSize GetPaperSize()
        {
            if (PaperSizes == null || PaperSizes.Count == 0)
                return null;

            var first = PrintUserControlModel.GetPageInterval().FirstOrDefault();
            var page = PaperSizes.FirstOrDefault(p => p.PageNumb == first) ?? PaperSizes.OrderBy(p => p.PageNumb).First();
            return page.PaperSize;
        }

        public void SavePrintTicket()
        {
            var printQueue = PrintUserControlModel.CurrentPrintQueue;
            UpdatePrinterName();
            if (printQueue?.UserPrintTicket == null)
                return;

            var stream = printQueue.UserPrintTicket.GetXmlStream();
            stream.Position = 0;
            PrintTicketXmlStream?.Dispose();
            PrintTicketXmlStream = stream;
        }

        public void RestorePrintTicket()
        {
            if (PrintTicketXmlStream == null)
                return;

            PrintTicketXmlStream.Position = 0;
            PrintUserControlModel.SetPrintTicket(new MemoryStream(PrintTicketXmlStream.ToArray()));
        }

        public void UpdatePrinterName()
        {
            PrinterFullName = PrintUserControlModel.PrintSettings.PrinterFullName;
        }

        /// <summary>
        /// Shows the changed settings of the row.
        /// </summary>
        public void Refresh()
        {
            UpdatePrinterName();
            PrintUserControlModel.UpdateSettings();
            NotifyOfPropertyChange(nameof(PrinterFullName));
            NotifyOfPropertyChange(nameof(PageFormats));
            NotifyOfPropertyChange(nameof(PrintUserControlModel));
        }

        /// <summary>
        /// Sends the document to its printer with its settings; a row printed, canceled or without a
        /// printer is skipped. Returns whether the document was sent.
        /// </summary>
        public async Task<bool> PrintAsync()
        {
            var printQueue = PrintUserControlModel.CurrentPrintQueue;
            if (IsPrinted || _isCanceled || printQueue == null)
                return false;

            IsPrinting = true;
            Status = LocalizationResources.Printing;
            try
            {
                // The printers are shared by the rows: the row's own ticket goes back to its printer first.
                RestorePrintTicket();
                var printing = PrintUserControlModel.PrintAsync(printQueue);
                if (printing != null)
                    await printing;
                if (_isCanceled)
                    return false;
                IsPrinted = true;
                Status = LocalizationResources.Printed;
                return true;
            }
            catch (Exception e)
            {
                Status = e.Message;
                throw;
            }
            finally
            {
                IsPrinting = false;
            }
        }

        /// <summary>
        /// Marks the row as waiting for its turn.
        /// </summary>
        public void SetInQueue()
        {
            if (!IsPrinted && !_isCanceled)
                Status = LocalizationResources.InQueue;
        }

        public void Cancel()
        {
            _isCanceled = true;
            IsPrinting = false;
            Status = LocalizationResources.Canceled;
        }

        /// <summary>
        /// Makes the row printable again.
        /// </summary>
        public void ResetStatus()
        {
            _isCanceled = false;
            IsPrinted = false;
            Status = string.Empty;
        }
    }
}
