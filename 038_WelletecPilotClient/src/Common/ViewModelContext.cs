/*
 * Stores each injected service unchanged in a get-only property, without null checks, so a null
 * argument surfaces only when a view model uses that member. Two members are built here instead of
 * injected, once per context, so every view model sharing this instance shares them too. Which
 * member a caller sees depends on the interface it holds. Through IObjectCardViewModelContext,
 * DialogService and ExtensionsObserver resolve to the explicit implementations at the bottom.
 * Through IViewModelContext or the class itself, they resolve to the public properties of the same
 * names.
 */
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Services;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using IExtensionsService = Welletec.Pilot.Common.IExtensionsService;

namespace Welletec.Pilot.Client.Common
{
    /// <summary>
    /// The services the programs' containers build, handed as one to the view models (built last in
    /// ContainerBootstrapper). The extensions' file handlers are gathered by a FileHandlerAggregator
    /// over the extensions observer; the object cards get this context with the object card dialogs
    /// over the dialog service.
    /// </summary>
    public class ViewModelContext : IViewModelContext, IObjectCardViewModelContext
    {
        /// <summary>
        /// Created once in the constructor. It is returned only through the object card interface's
        /// DialogService, never through the public DialogService property.
        /// </summary>
        private readonly IObjectCardDialogService _objectCardDialogService;

        public ViewModelContext(IDialogService dialogService,
                                IContextWrapper context,
                                IConnectionListener connectionListener,
                                IPilotStorage pilotStorage,
                                IExtensionsObserver extensionsObserver,
                                Services.BarcodeSearchService.IBarcodeSearchService barcodeSearchService,
                                IViewModelFactory viewModelFactory,
                                IEventAggregator eventAggregator,
                                Services.ImportService.IImportService importService,
                                DocumentTemplates.IDocumentTemplatesProvider documentTemplatesProvider,
                                ICommandsController commandsController,
                                ITaskTemplatesProvider taskTemplatesProvider,
                                IReportsProvider reportsProvider,
                                Services.XpsMergerService.IDocumentMergerService documentMergerService,
                                Services.XpsViewerService.IXpsViewerService xpsViewerService,
                                Services.DocumentExplorerService.IDocumentExplorerService documentExplorerService,
                                IDocumentProcessor documentProcessor,
                                INewTabDashboardService newTabDashboardService,
                                IExternalFilesService externalFilesService,
                                IReportExtension2 reportExtension,
                                ICalendarObserver calendarObserver)
        {
            DialogService = dialogService;
            Context = context;
            ConnectionListener = connectionListener;
            PilotStorage = pilotStorage;
            ExtensionsObserver = extensionsObserver;
            BarcodeSearchService = barcodeSearchService;
            ViewModelFactory = viewModelFactory;
            EventAggregator = eventAggregator;
            ImportService = importService;
            DocumentTemplatesProvider = documentTemplatesProvider;
            CommandsController = commandsController;
            TaskTemplatesProvider = taskTemplatesProvider;
            ReportsProvider = reportsProvider;
            DocumentMergerService = documentMergerService;
            XpsViewerService = xpsViewerService;
            DocumentExplorerService = documentExplorerService;
            DocumentProcessor = documentProcessor;
            NewTabDashboardService = newTabDashboardService;
            ExternalFilesService = externalFilesService;
            ReportExtension = reportExtension;
            CalendarObserver = calendarObserver;
            // Built from the same observer that ExtensionsObserver exposes, so the aggregated file
            // handlers and the observer come from one source.
            FileHandlerAggregator = new FileHandlerAggregator(extensionsObserver);
            // Wraps the same dialog service that the public DialogService returns.
            _objectCardDialogService = new ObjectCardDialogService(dialogService);
        }

        public IDialogService DialogService { get; }
        public IContextWrapper Context { get; }
        public IConnectionListener ConnectionListener { get; }
        public IPilotStorage PilotStorage { get; }
        public IExtensionsObserver ExtensionsObserver { get; }
        public Services.BarcodeSearchService.IBarcodeSearchService BarcodeSearchService { get; }
        public IViewModelFactory ViewModelFactory { get; }
        public IEventAggregator EventAggregator { get; }
        public ITaskTemplatesProvider TaskTemplatesProvider { get; }
        public IReportsProvider ReportsProvider { get; }
        public Services.ImportService.IImportService ImportService { get; }
        public Services.XpsMergerService.IDocumentMergerService DocumentMergerService { get; }
        public DocumentTemplates.IDocumentTemplatesProvider DocumentTemplatesProvider { get; }
        public ICommandsController CommandsController { get; }
        public IDocumentProcessor DocumentProcessor { get; }
        public Services.XpsViewerService.IXpsViewerService XpsViewerService { get; }
        public Services.DocumentExplorerService.IDocumentExplorerService DocumentExplorerService { get; }
        /// <summary>
        /// Typed as IFileHandler, so consumers treat the aggregator as a single handler.
        /// </summary>
        public IFileHandler FileHandlerAggregator { get; }
        public INewTabDashboardService NewTabDashboardService { get; }
        public IExternalFilesService ExternalFilesService { get; }
        /// <summary>
        /// Returns this instance itself. The object card context therefore shares every service and
        /// both derived members with this context instead of holding copies.
        /// </summary>
        public IObjectCardViewModelContext ObjectCardContext => this;
        public IReportExtension2 ReportExtension { get; }
        public ICalendarObserver CalendarObserver { get; }

        /// <summary>
        /// Only callers holding the object card interface get the wrapped service. The public
        /// DialogService property still returns the raw dialog service.
        /// </summary>
        IObjectCardDialogService IObjectCardViewModelContext.DialogService => _objectCardDialogService;

        /// <summary>
        /// Returns the same observer object, seen through the narrower IExtensionsService type
        /// named by the alias in the using list.
        /// </summary>
        IExtensionsService IObjectCardViewModelContext.ExtensionsObserver => ExtensionsObserver;
    }
}
