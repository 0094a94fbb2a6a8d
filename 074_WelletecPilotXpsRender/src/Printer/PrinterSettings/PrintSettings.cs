using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Printing;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Converters;

namespace Welletec.Pilot.XpsRender.Printer.PrinterSettings
{
    /// <summary>
    /// The print settings of one document as the print dialog edits them. A change of a format
    /// setting through its property counts as a manual change (the printer, the copies and the
    /// page range are not format: a print rule's summary shows them beside its name);
    /// ApplySettings takes another's settings without that.
    /// </summary>
    public class PrintSettings : PropertySetterBase, IPrintable
    {
        private PrintQueue _currentPrintQueue;
        private bool? _needFitToPaper;
        private bool? _needAutoRotateAndCenter;
        private bool? _needAutoSelectPaperSource;
        private bool? _needPrintAsImage;
        private bool? _needToPrintAnnotations;
        private bool? _needTilePages;
        private string _selectedQuality;
        private int _copyCount;
        private string _userPageRange;
        private int _overLap;
        private double _scale;
        private int _pageCount;
        private List<PrintQueue> _printList = new List<PrintQueue>();

        public PrintSettings()
        {
            PrintHelper = new PrintHelper();
            QualityList = ImageQuality.GetList();
            SetDefault();
        }

        public event EventHandler UpdatePreviewEvent;
        public event EventHandler UpdateSettingsString;
        public event EventHandler SettingsChangedManuallyEvent;

        /// <summary>
        /// Raised when the printer or the ticket kept for it changed.
        /// </summary>
        public event EventHandler ChangeProperties;

        public PrintQueue CurrentPrintQueue
        {
            get { return _currentPrintQueue; }
            set
            {
                // The printer is the owner's to count as a manual change or not (a print rule
                // sets it too), so no SettingsChangedManuallyEvent here.
                if (ReferenceEquals(_currentPrintQueue, value))
                    return;
                _currentPrintQueue = value;
                NotifyOfPropertyChange(nameof(CurrentPrintQueue));
                NotifyOfPropertyChange(nameof(PrinterFullName));
                NotifyOfPropertyChange(nameof(CanChangeCopyCount));
                OnSettingsChanged(true);
                ChangeProperties?.Invoke(this, EventArgs.Empty);
            }
        }

        public string PrinterFullName
        {
            get { return _currentPrintQueue?.FullName; }
        }

        public bool? NeedFitToPaper
        {
            get { return _needFitToPaper; }
            set { SetValue(ref _needFitToPaper, value, nameof(NeedFitToPaper), true); }
        }

        public bool? NeedAutoRotateAndCenter
        {
            get { return _needAutoRotateAndCenter; }
            set { SetValue(ref _needAutoRotateAndCenter, value, nameof(NeedAutoRotateAndCenter), true); }
        }

        public bool? NeedAutoSelectPaperSource
        {
            get { return _needAutoSelectPaperSource; }
            set { SetValue(ref _needAutoSelectPaperSource, value, nameof(NeedAutoSelectPaperSource), false); }
        }

        public bool? NeedPrintAsImage
        {
            get { return _needPrintAsImage; }
            set { SetValue(ref _needPrintAsImage, value, nameof(NeedPrintAsImage), true); }
        }

        public string SelectedQuality
        {
            get { return _selectedQuality; }
            set { SetValue(ref _selectedQuality, value, nameof(SelectedQuality), true); }
        }

        public int CopyCount
        {
            get { return _copyCount; }
            set { SetValue(ref _copyCount, value, nameof(CopyCount), false, false); }
        }

        public string UserPageRange
        {
            get { return _userPageRange; }
            set { SetValue(ref _userPageRange, value, nameof(UserPageRange), true, false); }
        }

        /// <summary>
        /// More than one copy can be asked for when the printer takes more than one.
        /// </summary>
        public bool CanChangeCopyCount
        {
            get
            {
                if (_currentPrintQueue == null)
                    return false;
                var maxCopyCount = _currentPrintQueue.GetPrintCapabilities().MaxCopyCount;
                return maxCopyCount.HasValue && maxCopyCount.Value > 1;
            }
        }

        public List<string> QualityList { get; }

        public PrintHelper PrintHelper { get; set; }

        public bool? NeedToPrintAnnotations
        {
            get { return _needToPrintAnnotations; }
            set { SetValue(ref _needToPrintAnnotations, value, nameof(NeedToPrintAnnotations), true); }
        }

        public bool? NeedTilePages
        {
            get { return _needTilePages; }
            set { SetValue(ref _needTilePages, value, nameof(NeedTilePages), true); }
        }

        public int OverLap
        {
            get { return _overLap; }
            set { SetValue(ref _overLap, value, nameof(OverLap), true); }
        }

        public double Scale
        {
            get { return _scale; }
            set { SetValue(ref _scale, value, nameof(Scale), true); }
        }

        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                NotifyOfPropertyChange(nameof(PageCount));
            }
        }

        public string SettingsString { get; private set; }

        /// <summary>
        /// Rebuilds the summary of the settings and tells its readers.
        /// </summary>
        public void UpdateStringSettings()
        {
            SettingsString = PrintSettingsConverter.Convert(this);
            NotifyOfPropertyChange(nameof(SettingsString));
            UpdateSettingsString?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The printers offered; a current printer that is not among them gives way to the
        /// system's default printer when offered, else to the first.
        /// </summary>
        public void SetPrintList(List<PrintQueue> printersList)
        {
            _printList = printersList ?? new List<PrintQueue>();
            if (_currentPrintQueue != null && _printList.Any(p => p.FullName == _currentPrintQueue.FullName))
                return;
            string defaultName = null;
            try
            {
                defaultName = LocalPrintServer.GetDefaultPrintQueue()?.FullName;
            }
            catch (PrintQueueException)
            {
            }
            _currentPrintQueue = _printList.FirstOrDefault(p => p.FullName == defaultName) ?? _printList.FirstOrDefault();
            NotifyOfPropertyChange(nameof(CurrentPrintQueue));
            NotifyOfPropertyChange(nameof(PrinterFullName));
            OnSettingsChanged(true);
        }

        public void ApplySettings(IPrintable settings)
        {
            if (settings == null)
                return;
            _currentPrintQueue = settings.CurrentPrintQueue;
            _needFitToPaper = settings.NeedFitToPaper;
            _needAutoRotateAndCenter = settings.NeedAutoRotateAndCenter;
            _needAutoSelectPaperSource = settings.NeedAutoSelectPaperSource;
            _needPrintAsImage = settings.NeedPrintAsImage;
            _selectedQuality = settings.SelectedQuality;
            _copyCount = settings.CopyCount;
            _userPageRange = settings.UserPageRange;
            _needToPrintAnnotations = settings.NeedToPrintAnnotations;
            _needTilePages = settings.NeedTilePages;
            _overLap = settings.OverLap;
            _scale = settings.Scale;
            Raise();
            OnSettingsChanged(true);
        }

        public void Raise()
        {
            NotifyOfAllPropertiesChanged();
        }

        /// <summary>
        /// The paper formats of the pages printed, each with the number of its pages, as
        /// "A4 x 3; A3 x 1". Pages are those of currentPages (page numbers from 1), all when null.
        /// </summary>
        public string GetPagesFormats(IList<PaperSizeEx> pages, int[] currentPages)
        {
            if (pages == null)
                return string.Empty;
            var printed = currentPages == null ? pages : pages.Where(p => currentPages.Contains(p.PageNumb));
            var formats = printed.Where(p => p.PaperSize != null)
                .GroupBy(p => GetFormatName(p.PaperSize))
                .Select(g => string.Format(CultureInfo.CurrentCulture, "{0} x {1}", g.Key, g.Count()));
            return string.Join("; ", formats);
        }

        private static string GetFormatName(System.Drawing.Printing.PaperSize paperSize)
        {
            if (!string.IsNullOrEmpty(paperSize.PaperName))
                return paperSize.PaperName;
            // Sizes are in hundredths of an inch.
            return string.Format(CultureInfo.CurrentCulture, "{0:0}x{1:0}", paperSize.Width * 0.254, paperSize.Height * 0.254);
        }

        /// <summary>
        /// The XML of the ticket kept for the printer; null before a printer is prepared.
        /// </summary>
        public string GetUserPrintTicketStream()
        {
            var stream = PrintHelper?.UserPrintTicketStream;
            if (stream == null)
                return null;
            using (var reader = new System.IO.StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The installed printers (local and connected) but the XPS document writers.
        /// </summary>
        public static IEnumerable<PrintQueue> GetRealPrinterCollection()
        {
            using (var printServer = new LocalPrintServer())
            {
                return printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                    .Where(q => !q.QueueDriver.Name.StartsWith("Microsoft XPS Document Writer", StringComparison.Ordinal)).ToList();
            }
        }

        public PrintSettings GetSettingsCopy()
        {
            var copy = new PrintSettings { PageCount = PageCount, PrintHelper = PrintHelper };
            copy.SetPrintList(_printList);
            copy.ApplySettings(this);
            return copy;
        }

        public void SetDefault()
        {
            _needFitToPaper = false;
            _needAutoRotateAndCenter = false;
            _needAutoSelectPaperSource = false;
            _needPrintAsImage = false;
            _needToPrintAnnotations = false;
            _needTilePages = false;
            _selectedQuality = QualityList[2];
            _copyCount = 1;
            _userPageRange = "1-" + PageCount;
            _overLap = 0;
            _scale = 1.0;
            Raise();
            OnSettingsChanged(true);
        }

        private void SetValue<T>(ref T field, T value, string propertyName, bool changesPreview, bool isManual = true)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            NotifyOfPropertyChange(propertyName);
            OnSettingsChanged(changesPreview);
            if (isManual)
                SettingsChangedManuallyEvent?.Invoke(this, EventArgs.Empty);
        }

        private void OnSettingsChanged(bool changesPreview)
        {
            UpdateStringSettings();
            if (changesPreview)
                UpdatePreviewEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
