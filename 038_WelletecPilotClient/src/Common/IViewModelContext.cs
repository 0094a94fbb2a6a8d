/*
 * Gathers the services a view model needs into one context: dialogs, connection state, storage,
 * extensions, barcode search, factories, events, templates, reports, import, document merging,
 * processing, viewing, exploring, file handling, the dashboard, external files, object cards and
 * the calendar. Every member is a getter, so consumers read services through this contract but
 * cannot replace them.
 */
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Services;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;

namespace Welletec.Pilot.Client.Common
{
    public interface IViewModelContext
    {
        IDialogService DialogService { get; }
        IContextWrapper Context { get; }
        IConnectionListener ConnectionListener { get; }
        IPilotStorage PilotStorage { get; }
        /// <summary>
        /// Extensions, Services and DocumentTemplates types are written with paths relative to the
        /// Welletec.Pilot.Client namespace.
        /// </summary>
        Extensions.IExtensionsObserver ExtensionsObserver { get; }
        Services.BarcodeSearchService.IBarcodeSearchService BarcodeSearchService { get; }
        IViewModelFactory ViewModelFactory { get; }
        IEventAggregator EventAggregator { get; }
        ITaskTemplatesProvider TaskTemplatesProvider { get; }
        IReportsProvider ReportsProvider { get; }
        Services.ImportService.IImportService ImportService { get; }
        Services.XpsMergerService.IDocumentMergerService DocumentMergerService { get; }
        DocumentTemplates.IDocumentTemplatesProvider DocumentTemplatesProvider { get; }
        ICommandsController CommandsController { get; }
        IDocumentProcessor DocumentProcessor { get; }
        Services.XpsViewerService.IXpsViewerService XpsViewerService { get; }
        Services.DocumentExplorerService.IDocumentExplorerService DocumentExplorerService { get; }
        /// <summary>
        /// Named as an aggregator but typed as a single IFileHandler.
        /// </summary>
        IFileHandler FileHandlerAggregator { get; }
        INewTabDashboardService NewTabDashboardService { get; }
        IExternalFilesService ExternalFilesService { get; }
        IObjectCardViewModelContext ObjectCardContext { get; }
        IReportExtension2 ReportExtension { get; }
        ICalendarObserver CalendarObserver { get; }
    }
}
