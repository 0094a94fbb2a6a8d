using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Printer
{
    /// <summary>
    /// The print dialog of one document: the printers, the print settings and the pages to print
    /// (all, the page shown or a range of the user's). Print sends them through the print sender
    /// and raises Printed once the job is written.
    /// </summary>
    public class PrintUserControlModel : PropertyChangedBase, IDisposable
    {
        protected readonly IPrintPreviewCreator _previewCreator;
        protected readonly IPrintSender _printSender;
        protected readonly IThreeStateCheckBoxHandler _threeStateCheckBoxHandler;
        protected readonly IContextThreadDispatcher _dispatcher;
        protected readonly IPrintStateNotifier _printStateNotifier;
        private readonly DelegateCommand _printCommand;
        private PrintSettings _printSettings;
        private PrintPageRange _printPageRangeSelection;
        private bool _isPrinting;

        public event EventHandler Printed;

        public PrintUserControlModel(IPrintPreviewCreator previewCreator, IPrintSender printSender, IThreeStateCheckBoxHandler threeStateCheckBoxHandler,
            IContextThreadDispatcher dispatcher, bool supportsVectorPrinting, IPrintStateNotifier printStateNotifier = null)
        {
            _previewCreator = previewCreator;
            _printSender = printSender;
            _threeStateCheckBoxHandler = threeStateCheckBoxHandler;
            _dispatcher = dispatcher;
            _printStateNotifier = printStateNotifier;
            SupportsVectorPrinting = supportsVectorPrinting;
            _printCommand = new DelegateCommand(Print, CanPrint);

            PrintersList = GetPrinters();
            var settings = new PrintSettings { PageCount = XpsPrintable?.PageCount ?? 0 };
            settings.SetDefault();
            // A document that cannot be printed as vectors is printed as images.
            if (!supportsVectorPrinting)
                settings.NeedPrintAsImage = true;
            settings.SetPrintList(PrintersList);
            PrintSettings = settings;
        }

        public IXpsPrintable XpsPrintable => _printSender?.XpsPrintable;

        public bool SupportsVectorPrinting { get; }

        public bool NeedThreeStateCheckBoxes => _threeStateCheckBoxHandler != null && _threeStateCheckBoxHandler.NeedThreeStateCheckBoxes;

        public List<PrintQueue> PrintersList { get; private set; }

        public PrintSettings PrintSettings
        {
            get { return _printSettings; }
            set
            {
                if (_printSettings != null)
                    _printSettings.PropertyChanged -= OnPrintSettingsChanged;
                _printSettings = value;
                if (_printSettings != null)
                    _printSettings.PropertyChanged += OnPrintSettingsChanged;
                NotifyOfPropertyChange(nameof(PrintSettings));
                NotifyOfPropertyChange(nameof(CurrentPrintQueue));
                RaiseCanPrintChanged();
            }
        }

        public virtual PrintQueue CurrentPrintQueue
        {
            get { return PrintSettings.CurrentPrintQueue; }
            set
            {
                PrintSettings.CurrentPrintQueue = value;
                NotifyOfPropertyChange(nameof(CurrentPrintQueue));
            }
        }

        public PrintPageRange PrintPageRangeSelection
        {
            get { return _printPageRangeSelection; }
            set
            {
                _printPageRangeSelection = value;
                NotifyOfPropertyChange(nameof(PrintPageRangeSelection));
                RaiseCanPrintChanged();
            }
        }

        public DelegateCommand PrintCommand => _printCommand;

        /// <summary>
        /// The page numbers (from 1) to print, in print order; empty when the user's range does not
        /// read.
        /// </summary>
        public int[] GetPageInterval()
        {
            var pageCount = PrintSettings.PageCount;
            switch (PrintPageRangeSelection)
            {
                case PrintPageRange.CurrentPage:
                    return new[] { XpsPrintable.ViewPageNumber };
                case PrintPageRange.UserPages:
                    return PagesPrintOrder.Parse(PrintSettings.UserPageRange, pageCount);
                default:
                    return PagesPrintOrder.IntArray(1, pageCount);
            }
        }

        public Task ShowPrintingDocAsync(IPreviewModel previewModel, bool isSimplePrinting)
        {
            return _previewCreator == null
                ? Task.CompletedTask
                : _previewCreator.ShowPrintingDocAsync(previewModel, PrintSettings, GetPageInterval(), isSimplePrinting);
        }

        private bool CanPrint()
        {
            return !_isPrinting && _printSender != null && CurrentPrintQueue != null && GetPageInterval().Any();
        }

        private async void Print()
        {
            _isPrinting = true;
            RaiseCanPrintChanged();
            try
            {
                await _printSender.PrintAsync(PrintSettings, GetPageInterval(), CurrentPrintQueue);
            }
            finally
            {
                _isPrinting = false;
                RaiseCanPrintChanged();
            }
            Printed?.Invoke(this, EventArgs.Empty);
        }

        private void OnPrintSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PrintSettings.CurrentPrintQueue))
                NotifyOfPropertyChange(nameof(CurrentPrintQueue));
            RaiseCanPrintChanged();
        }

        private void RaiseCanPrintChanged()
        {
            _printCommand?.RaiseCanExecuteChanged();
            _printStateNotifier?.NotifyCanPrint(_printCommand != null && CanPrint());
        }

        private static List<PrintQueue> GetPrinters()
        {
            using (var printServer = new LocalPrintServer())
            {
                return printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }).ToList();
            }
        }

        public void Dispose()
        {
            StopTimer();
            if (_printSettings != null)
                _printSettings.PropertyChanged -= OnPrintSettingsChanged;
            _previewCreator?.Dispose();
        }

        // The batch print list's members: one model a document, its printer taken from a shared list.

        private string _nullCurrentPrintQueueText = string.Empty;
        private IPreviewModel _xpsPreviewModel;
        private System.Threading.Timer _previewTimer;

        public bool IsSingleDocPrinting { get; set; } = true;

        public bool IsEnabledForCommonPrint { get; set; } = true;

        /// <summary>
        /// Shown in place of the printer when none is current (none, or several differing ones).
        /// </summary>
        public string NullCurrentPrintQueueText
        {
            get { return _nullCurrentPrintQueueText; }
            set
            {
                _nullCurrentPrintQueueText = value;
                NotifyOfPropertyChange(nameof(NullCurrentPrintQueueText));
            }
        }

        public string NullActiveRuleText { get; set; }

        /// <summary>
        /// The preview the document is shown in; a settings change shows it again there after a short delay.
        /// </summary>
        public IPreviewModel XpsPreviewModel
        {
            get { return _xpsPreviewModel; }
            set
            {
                StopTimer();
                if (_printSettings != null)
                    _printSettings.UpdatePreviewEvent -= OnUpdatePreview;
                _xpsPreviewModel = value;
                if (_xpsPreviewModel == null || _printSettings == null)
                    return;
                _printSettings.UpdatePreviewEvent += OnUpdatePreview;
                ShowPrintingDocAsync(_xpsPreviewModel, false);
            }
        }

        public void StopTimer()
        {
            _previewTimer?.Dispose();
            _previewTimer = null;
        }

        private void OnUpdatePreview(object sender, EventArgs e)
        {
            StopTimer();
            var previewModel = _xpsPreviewModel;
            _previewTimer = new System.Threading.Timer(_ => _dispatcher.BeginInvoke(() =>
            {
                if (previewModel == _xpsPreviewModel)
                    ShowPrintingDocAsync(previewModel, false);
            }), null, 500, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// The printers offered; with selectDefault the document's printer becomes the default one when it is not among them.
        /// </summary>
        public void SetPrinters(List<PrintQueue> printers, bool selectDefault)
        {
            PrintersList = printers ?? new List<PrintQueue>();
            if (selectDefault)
                PrintSettings.SetPrintList(PrintersList);
            NotifyOfPropertyChange(nameof(PrintersList));
        }

        /// <summary>
        /// Takes a stored printer (null when it is not installed) without counting it as a manual change.
        /// </summary>
        protected void SetSavedPrinter(PrintQueue printer)
        {
            PrintSettings.CurrentPrintQueue = printer;
            NotifyOfPropertyChange(nameof(CurrentPrintQueue));
            RaiseCanPrintChanged();
        }

        /// <summary>
        /// Gives the current printer the ticket (its XML) and keeps it for the document.
        /// </summary>
        public void SetPrintTicket(System.IO.Stream ticketXml)
        {
            var printQueue = CurrentPrintQueue;
            if (printQueue == null || ticketXml == null)
                return;
            printQueue.UserPrintTicket = ZeroPrintTicketFix.GetPrintTicket(ticketXml);
            PrintSettings.PrintHelper.PrintPrepare(printQueue);
        }

        public void SetPrintTicket(string ticketXml)
        {
            if (string.IsNullOrEmpty(ticketXml))
                return;
            SetPrintTicket(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(ticketXml)));
        }

        /// <summary>
        /// Tells the print state anew, e.g. after the settings were replaced by merged ones.
        /// </summary>
        public void OnErrorsChanged()
        {
            NotifyOfPropertyChange(nameof(PrintSettings));
            RaiseCanPrintChanged();
        }
    }
}
