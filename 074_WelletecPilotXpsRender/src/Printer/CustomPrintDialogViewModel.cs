/*
 * View model for the print dialog. It holds the printer list, the selected queue, the page-range
 * choice, the quality and the option flags, and turns them into a print job. Init fills the list
 * and selects the system default queue, or else the first one. Selecting a queue loads the
 * driver's default DEVMODE into the queue's user print ticket and recomputes the allowed copy
 * range. Print rebuilds the ticket through a DEVMODE round trip, resolves the pages and starts a
 * background STA thread, then calls CloseView. That thread prints under the caller's lock through
 * the shared static OpenFileFromStream, and it raises failures through the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Printer.PrintHelper;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class CustomPrintDialogViewModel : PropertyChangedBase, IValidationErrorsHandler
    {
        /// <summary>
        /// Win32 DocumentPropertiesW. With mode 0 it returns the buffer size needed; with
        /// DM_OUT_BUFFER (2) it fills the output buffer. A return value of 1 (IDOK) means success.
        /// </summary>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, EntryPoint = "DocumentPropertiesW", ExactSpelling = true, SetLastError = true)]
        private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, [MarshalAs(UnmanagedType.LPWStr)] String pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

        private PrintQueue _currentPrintQueue;
        private IEnumerable<PrintQueue> _printerList;
        private string _selectedQuality;
        private string _userPageRange;
        private PrintPageRange _printPageRangeSelection;
        private bool _isVisibleDpiChange;
        private readonly DelegateCommand _printCommand;
        private readonly DelegateCommand _showPrinterPropertiesCommand;
        /// <summary>
        /// Static, so one renderer and its progress event are shared by every dialog instance.
        /// </summary>
        private static readonly OpenFileFromStream FileManager = new OpenFileFromStream();
        private readonly IDocumentViewer _documentViewerEx;
        private readonly MemoryStream _documentStream;
        /// <summary>
        /// Supplied by the caller. Print jobs from any dialogs given the same object run one at a
        /// time.
        /// </summary>
        private readonly object _lockObj;
        private readonly BarcodeLabelContent _barcodeLabelContent;
        /// <summary>
        /// Static. It affects the printer list built by every instance's Init.
        /// </summary>
        public static bool IsShowVirtualPrinters;

        /// <summary>
        /// Upper bound is int.MaxValue until a queue is selected; after that, the CurrentPrintQueue
        /// setter replaces it with the queue's MaxCopyCount.
        /// </summary>
        IntRangeChecker _validCopyRange = new IntRangeChecker
        {
            Minimum = 0,
            Maximum = int.MaxValue
        };

        public PrintQueue CurrentPrintQueue
        {
            get { return _currentPrintQueue; }
            // Value must be non-null, because PreparationPrinterQueue reads its FullName. The
            // ticket is prepared before the copy range is rebuilt and before either change is
            // announced.
            set
            {
                _currentPrintQueue = value;

                PreparationPrinterQueue();

                _validCopyRange = new IntRangeChecker {Minimum = 0, Maximum = CurrentPrintQueueMaxCopyCount};

                NotifyOfPropertyChange(() => CurrentPrintQueue);
                NotifyOfPropertyChange(() => ValidCopyRange);
            }
        }

        private int CurrentPrintQueueMaxCopyCount
        {
            get
            {
                var maxCopyCount = _currentPrintQueue.GetPrintCapabilities().MaxCopyCount;
                // A driver that reports no maximum gives 1, so the valid copy range becomes 0 to
                // 1.
                return maxCopyCount.HasValue ? maxCopyCount.Value : 1;
            }
        }

        public IntRangeChecker ValidCopyRange
        {
            get { return _validCopyRange; }
        }

        public IEnumerable<PrintQueue> PrintersList
        {
            get { return _printerList; }
            set
            {
                _printerList = value;
                NotifyOfPropertyChange(() => PrintersList);
                // CanPrint depends on the list being non-empty, so the print command is
                // re-evaluated on every assignment.
                _printCommand.RaiseCanExecuteChanged();
            }
        }

        public string SelectedQuality
        {
            get { return _selectedQuality; }
            set
            {
                // Null or empty input falls back to "High".
                _selectedQuality = string.IsNullOrEmpty(value) ? "High" : value;
                NotifyOfPropertyChange(() => SelectedQuality);
            }
        }

        public string DefaultPageRange { get; set; }

        /// <summary>
        /// Read live from the viewer on each access, not cached.
        /// </summary>
        public int CurrentPage
        {
            get { return _documentViewerEx.ViewPageNumber; }
        }

        public string UserPageRange
        {
            get { return _userPageRange; }
            set
            {
                _userPageRange = value;
                NotifyOfPropertyChange(() => UserPageRange);
            }

        }

        public PrintPageRange PrintPageRangeSelection
        {
            get { return _printPageRangeSelection; }           
            set
            {
                _printPageRangeSelection = value;
                NotifyOfPropertyChange(() => PrintPageRangeSelection);
            }
        }

        public bool IsVisibleDpiChange
        {
            get { return _isVisibleDpiChange; }
            set
            {
                _isVisibleDpiChange = value;
                NotifyOfPropertyChange(() => IsVisibleDpiChange);
            }
        }

        public List<string> QualityList { get; set; }

        private int MaxPage
        {
            get { return _documentViewerEx.PageCount; }
        }

        public bool NeedFitToPaper { get; set; }

        public bool NeedAutoRotateAndCenter { get; set; }

        public bool NeedAutoSelectPaperSource { get; set; }

        public bool NeedPrintAsImage { get; set; }

        /// <summary>
        /// Keyed by the element that holds the error; the view looks up its page-range text box
        /// here.
        /// </summary>
        public Dictionary<object, System.Collections.Generic.IList<string>> Errors { get; set; }

        /// <summary>
        /// Lets the print command re-check CanPrint whenever validation errors are added or
        /// removed.
        /// </summary>
        public void OnErrorsChanged()
        {
            _printCommand.RaiseCanExecuteChanged();
        }

        public ICommand PrintCommand
        {
            get { return _printCommand; }
        }

        public ICommand ShowPrinterPropertiesCommand
        {
            get { return _showPrinterPropertiesCommand; }
        }

        /// <summary>
        /// The event lives on the static FileManager, so a handler stays referenced until it is
        /// removed.
        /// </summary>
        public static event EventHandler<PercentagesChangedEventArgs> PrintAsImagePrepareProcessChanged
        {
            add { FileManager.SaveAsImageProgressChanged += value; }
            remove { FileManager.SaveAsImageProgressChanged -= value; }
        }

        public CustomPrintDialogViewModel(IDocumentViewer documentViewer, MemoryStream fileStream, object lockObject, BarcodeLabelContent barcodeLabelContent)
        {
            _lockObj = lockObject;
            _barcodeLabelContent = barcodeLabelContent;
            _documentViewerEx = documentViewer;
            _documentStream = fileStream;
            Errors = new Dictionary<object, System.Collections.Generic.IList<string>>();
            // Must be created before PrintersList is assigned below, because that setter calls
            // RaiseCanExecuteChanged on it.
            _printCommand = new DelegateCommand(Print, CanPrint);
            _showPrinterPropertiesCommand = new DelegateCommand(ShowPrinterProperties);
            PrintersList = new List<PrintQueue>();
            QualityList = ImageQuality.GetList();
            // Takes the third entry from ImageQuality.GetList, which assumes that list has at
            // least three items.
            SelectedQuality = QualityList[2];
            // For a 12-page document both DefaultPageRange and UserPageRange become "1-12".
            UserPageRange = DefaultPageRange = "1-" + MaxPage;
        }

        /// <summary>
        /// Called from the view once content has rendered. With no printers it returns early,
        /// leaving CurrentPrintQueue unset and the print command disabled.
        /// </summary>
        internal void Init()
        {
            PrintersList = GetRealPrinterCollection();
            if (!PrintersList.Any())
            {
                return;
            }
            // The system default queue is matched by FullName; if it was filtered out as virtual,
            // the first listed queue is used instead.
            var currentPrintQueue = PrintersList.FirstOrDefault(p => p.FullName.Equals(LocalPrintServer.GetDefaultPrintQueue().FullName));
            CurrentPrintQueue = currentPrintQueue ?? PrintersList.First();
        }

        private void PrintiXpsAsync(MemoryStream documentStream, PrinterUserSettings printerUserSettings)
        {
            // WPF page visuals need an STA thread. Marking it as background means it does not keep
            // the process alive.
            var threadPrinter = new System.Threading.Thread(() => PrintXpsDocumentFile(documentStream, printerUserSettings)) {IsBackground = true, Name = GetType().Name};
            threadPrinter.SetApartmentState(System.Threading.ApartmentState.STA);
            threadPrinter.Start();
        }

        void Print()
        {
            // The user ticket goes through a DEVMODE round trip, so the copy count patched in
            // GetDevModeFromPrintQueue is applied to the ticket before it is captured.
            var printTicketConverter = new PrintTicketConverter(CurrentPrintQueue.FullName, CurrentPrintQueue.ClientPrintSchemaVersion);
            byte[] devMode = GetDevModeFromPrintQueue(printTicketConverter);
            CurrentPrintQueue.UserPrintTicket = printTicketConverter.ConvertDevModeToPrintTicket(devMode);

            int[] pagesToPrint;
            // CurrentPage gives a one-element array, UserPages parses the text bounded by MaxPage,
            // and any other value passes null.
            switch (PrintPageRangeSelection)
            {
                case PrintPageRange.AllPages:
                    pagesToPrint = PagesPrintOrder.IntArray(1, MaxPage);
                    break;
                case PrintPageRange.CurrentPage:
                    pagesToPrint = new int[] {CurrentPage};
                    break;
                case PrintPageRange.UserPages:
                    pagesToPrint = PagesPrintOrder.Parse(_userPageRange, MaxPage);
                    break;
                default:
                    pagesToPrint = null;
                    break;
            }

            // The settings snapshot is taken here; the view closes right away while printing
            // continues on the worker thread.
            PrintiXpsAsync(_documentStream, new PrinterUserSettings(CurrentPrintQueue, PrintPageRangeSelection, pagesToPrint, NeedFitToPaper, NeedAutoRotateAndCenter, NeedAutoSelectPaperSource, NeedPrintAsImage, ImageQuality.GetScale(SelectedQuality)));
            CloseView(true);
        }

        private void PreparationPrinterQueue()
        {
            // The first call only asks for the buffer size; the second call fills the pinned
            // buffer with the driver's default DEVMODE.
            int bytesNeeded = DocumentProperties(IntPtr.Zero, IntPtr.Zero, CurrentPrintQueue.FullName, IntPtr.Zero, IntPtr.Zero, 0);
            var devMode = new byte[bytesNeeded];
            GCHandle handlerDevMode = GCHandle.Alloc(devMode, GCHandleType.Pinned);
            // The buffer is pinned so the native call can write into it; the handle is freed
            // afterwards.
            int result = DocumentProperties(IntPtr.Zero, IntPtr.Zero, CurrentPrintQueue.FullName, handlerDevMode.AddrOfPinnedObject(), IntPtr.Zero, 2);
            if (result == 1)
            {
                var printTicketConverter = new PrintTicketConverter(CurrentPrintQueue.FullName, CurrentPrintQueue.ClientPrintSchemaVersion);
                CurrentPrintQueue.UserPrintTicket = printTicketConverter.ConvertDevModeToPrintTicket(devMode);
            }
            handlerDevMode.Free();
        }

        /// <summary>
        /// Runs on the printing thread. The lock is held for the whole job, from stream cleanup
        /// through spooling.
        /// </summary>
        private void PrintXpsDocumentFile(MemoryStream documentStream, PrinterUserSettings printerUserSettings)
        {
            lock (_lockObj)
            {
                try
                {
                    // The stream is first passed through XpsZeroLineDeleter, then barcode labels
                    // are injected, and the result is printed.
                    var fixedDocumentStream = new XpsZeroLineDeleter().FixZeroLine(documentStream);
                    var injectBarcodeLabelsStream = fixedDocumentStream.InjectBarcodeLabels(_barcodeLabelContent, null, null);
                    FileManager.Print(injectBarcodeLabelsStream.CreateMemoryStream(), printerUserSettings);
                }
                catch (PrintingCanceledException)
                {
                }
                catch (OutOfMemoryException ex)
                {
                    // Exceptions are wrapped and thrown from a callback run through
                    // DispatcherHolder.Dispatcher.RunSync rather than on this thread. When
                    // printing as an image, an out-of-memory error gets the message asking the
                    // user to reduce quality.
                    DispatcherHolder.Dispatcher.RunSync(() =>
                    {
                        if (NeedPrintAsImage)
                        {
                            throw new Exception(LocalizationResources.PrintingFailedMessageReduceQuality, ex);
                        }

                        throw new Exception(LocalizationResources.PrintingFailedMesasage, ex);
                    });
                }
                catch (Exception ex)
                {
                    // A PrintingCanceledException is swallowed above, so a cancelled job shows no
                    // message; every other failure is reported with the generic message.
                    DispatcherHolder.Dispatcher.RunSync(() => { throw new Exception(LocalizationResources.PrintingFailedMesasage, ex); });
                }
            }
        }

        /// <summary>
        /// Printing needs no validation errors and at least one printer.
        /// </summary>
        bool CanPrint()
        {
            return (Errors == null || Errors.Count == 0) && PrintersList.Any();
        }

        private void ShowPrinterProperties()
        {
            const int DmOut_Buffer = 2;
            const int DmIn_Prompt = 4;
            const int DmIn_Buffer = 8;
            // 4 + 8 = 12. Together with DmOut_Buffer, the native call receives 14: show the driver
            // dialog, read the current settings and write the result back.
            const int DmPromptPro = DmIn_Prompt + DmIn_Buffer;

            var printTicketConverter = new PrintTicketConverter(CurrentPrintQueue.FullName, CurrentPrintQueue.ClientPrintSchemaVersion);
            byte[] devMode = GetDevModeFromPrintQueue(printTicketConverter);

            var handlerDevMode = GCHandle.Alloc(devMode, GCHandleType.Pinned);
            var pDevMode = handlerDevMode.AddrOfPinnedObject();
            // The same pinned buffer is both input and output, so the driver dialog opens on the
            // current ticket's settings and writes the edits back into it.
            int result = DocumentProperties(IntPtr.Zero, IntPtr.Zero, CurrentPrintQueue.FullName, pDevMode, pDevMode, DmOut_Buffer + DmPromptPro);
            // 1 (IDOK) means the user accepted the dialog; any other result leaves the ticket
            // unchanged.
            if (result == 1)
            {
                CurrentPrintQueue.UserPrintTicket = printTicketConverter.ConvertDevModeToPrintTicket(devMode);
            }
            handlerDevMode.Free();
        }

        private byte[] GetDevModeFromPrintQueue(PrintTicketConverter printTicketConverter)
        {
            var devMode = printTicketConverter.ConvertPrintTicketToDevMode(CurrentPrintQueue.UserPrintTicket, BaseDevModeType.UserDefault);
            if (CurrentPrintQueue.UserPrintTicket.CopyCount != null)
            {
                // Only the low two bytes of the copy count, in BitConverter's byte order, are
                // written at offsets 0x56 and 0x57. On little-endian hardware, CopyCount 3 gives
                // bytes 03 00.
                byte[] copyCountBytes = BitConverter.GetBytes((int)CurrentPrintQueue.UserPrintTicket.CopyCount);
                devMode[0x56] = copyCountBytes[0];
                devMode[0x57] = copyCountBytes[1];
            }
            return devMode;
        }

        private IEnumerable<PrintQueue> GetRealPrinterCollection()
        {
            var printServer = new PrintServer();
            // Enumerates both local queues and connected network queues; the server is disposed as
            // soon as the collection is obtained.
            PrintQueueCollection queueCollection = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
            printServer.Dispose();
            // The list shows queues in reverse enumeration order. Here it is still lazy, so each
            // later enumeration reverses the collection again.
            var queueCollectionReverse = queueCollection.Reverse();
            if (IsShowVirtualPrinters)
            {
                return queueCollectionReverse;
            }

            // Queues are filtered by driver name, not queue name.
            var virtualPrintersNameList = new List<string> { "Microsoft XPS Document Writer", "Microsoft XPS Document Writer v4", "Loodsman XPS Driver", "Pilot XPS Driver" };

            // Materialized with ToList, so the filter runs once.
            return queueCollectionReverse.Where(printQueue => !virtualPrintersNameList.Contains(printQueue.QueueDriver.Name)).ToList();
        }
    }
}
