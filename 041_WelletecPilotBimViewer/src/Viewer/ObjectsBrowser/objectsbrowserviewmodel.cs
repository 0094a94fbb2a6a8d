/*
 * Hosts the objects browser: it creates the objects tree and the object info panel, and keeps a
 * toolbar that is rebuilt from current state. The tree drives everything. Selection changes
 * rebuild the toolbar at once, and model-part loading queues a rebuild on the dispatcher. Relation
 * updates from the data side are forwarded item by item to the info panel. Commands come mostly
 * from the shared main command source, so toolbar button states follow whatever that source
 * reports when the toolbar is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Data.Services;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.Adapters;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Theme;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;
using DialogService = Welletec.Pilot.BimViewer.Controls.Tools.IDialogService;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser
{
    public class ObjectsBrowserViewModel : PropertyChangedBase, IDisposable, IRelationsUpdater
    {
        private readonly IMainCommandSource _mainCommandSource;
        private DialogService _dialogService;
        
        /// <summary>
        /// The same collection instance is cleared and refilled on each rebuild, so UI bindings to
        /// it never need to be re-pointed.
        /// </summary>
        public ObservableCollection<object> ToolbarItems { get; } = [];

        public ObjectsBrowserViewModel(IRenderViewerViewModel renderViewerViewModel, ICoordinationModel coordinationModel,
            IMainCommandSource mainCommandSource, DialogService dialogService, 
            IUpdateDataService updateDataService, IObjectModifier modifier,
            IObjectsRepository repository, IMainViewModel mainViewModel, INodeStateService nodeStateService, ITypeImagesStorage imageStorage)
        {
            _mainCommandSource = mainCommandSource;
            _dialogService = dialogService;

            // The info panel is built from this tree instance, so the tree must exist first.
            ObjectsTreeViewModel = new ObjectsTreeViewModel(renderViewerViewModel, mainCommandSource, dialogService, updateDataService, nodeStateService, coordinationModel, imageStorage);
            ObjectsTreeViewModel.SelectedObjectsChanged += ObjectsTreeViewModelSelectedObjectsChanged;
            ObjectsTreeViewModel.LoadingModelParts += ObjectsTreeViewModelLoadingModelParts;

            var infoViewModelsFactory = new ObjectInfoViewModelsFactory(coordinationModel,
                dialogService, modifier, repository, mainViewModel);

            ObjectInfoViewModel = new ObjectInfoViewModel(ObjectsTreeViewModel, infoViewModelsFactory);

            // Builds the toolbar once so it is populated before any tree event fires.
            InvalidateToolbar();
        }

        private void ObjectsTreeViewModelSelectedObjectsChanged(object sender, EventArgs e)
        {
            InvalidateToolbar();
        }

        private void ObjectsTreeViewModelLoadingModelParts(object sender, EventArgs e)
        {
            // The rebuild is queued asynchronously on the dialog service's dispatcher instead of
            // running inside the event handler, so the bound collection is changed on that
            // dispatcher's thread.
            _dialogService.Dispatcher.BeginInvoke(new Action(InvalidateToolbar));
        }

        public ObjectsTreeViewModel ObjectsTreeViewModel { get; }

        public ObjectInfoViewModel ObjectInfoViewModel { get; }

        /// <summary>
        /// Rebuilds every toolbar item from scratch. Values read here, such as the report header
        /// and its enabled flag, are snapshots that stay stale until the next call.
        /// </summary>
        public void InvalidateToolbar()
        {
            ToolbarItems.Clear();
            var builder = new ToolbarBuilder(ToolbarItems);

            builder.AddToggleItem("miShowVersions")
                .WithStateCommand(_mainCommandSource.ToggleVersionsVisibilityCommand)
                .WithShowCaption(false);

            builder.AddSeparator();

            builder.AddButtonItem("UIDZoomToFitSelected")
                .WithCommand(_mainCommandSource.ZoomToFitSelectedCommand)
                .WithShowCaption(false);

            builder.AddSeparator();

            builder.AddButtonItem("tbiIsolateSelectedNodes")
                .WithCommand(ObjectsTreeViewModel.IsolateSelectedCommand)
                .WithShowCaption(false);

            builder.AddButtonItem("UIResetHiddenNodes")
                .WithCommand(ObjectsTreeViewModel.ResetHiddenNodesCommand)
                .WithShowCaption(false);

            builder.AddSeparator();

            var reportButtonBuilder = builder.AddMenuItem("tbiBuildReport");
            // With no object selected, the header offers a report for the whole model; otherwise
            // it offers one for the selected model parts.
            reportButtonBuilder.WithHeader(_mainCommandSource.IsNoObjectSelected() ? Resources.BuildReportForModel : Resources.BuildReportForSelectedModelParts)
                .WithIcon(Welletec.Pilot.Theme.Icons.Instance.ReportsIcon).WithIsEnabled(_mainCommandSource.CanBuildReport())
                .WithShowCaption(false);
            // The submenu is filled only when it is requested, so the list of available reports is
            // read when the menu opens, not when the toolbar is built.
            reportButtonBuilder.SubmenuRequested += (s, a) =>
            {
                foreach (var reportItem in ObjectsTreeNodeContextMenuDirector.GetAvailableReports(_mainCommandSource))
                {
                    // Every report shares one build command and is told apart by its Id as the
                    // command parameter. The item name is the toolbar prefix plus the report
                    // name's XAML form.
                    a.Builder.AddButtonItem("tbiBuildReport" + reportItem.Name.GetXamlName()).WithHeader(reportItem.Name).WithCommand(_mainCommandSource.BuildReportCommand)
                        .WithCommandParameter(reportItem.Id).WithIcon(ByteImageConverter.Convert(reportItem.Type.SvgIcon));
                }
            };

            // Each tuple pairs a command (Item1) with its item name (Item2). The separator is
            // added only when at least one loading command exists, so an empty group leaves no
            // stray separator.
            var availableCommand = ObjectsTreeViewModel.GetAvailableLoadingCommand();
            if (availableCommand.Any())
            {
                builder.AddSeparator();

                foreach (var commandTooltip in availableCommand)
                {
                    builder.AddButtonItem(commandTooltip.Item2)
                        .WithCommand(commandTooltip.Item1)
                        .WithShowCaption(false);
                }
            }

            builder.AddSeparator();

            builder.AddToggleItem("UIShowConflicts")
                .WithStateCommand(ObjectsTreeViewModel.HideConflictsCommand)
                .WithShowCaption(false);
        }

        /// <summary>
        /// The model part argument is not used; each relation object is passed to the info panel,
        /// which adds it or updates the existing one.
        /// </summary>
        public void AddOrUpdateRelations(IModelPartInfo modelPartInfo, IReadOnlyList<IDataObject> relations)
        {
            foreach (var remark in relations)
            {
                ObjectInfoViewModel.AddOrUpdateRelation(remark);
            }
        }

        public void DeleteRelations(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> relations)
        {
            foreach (var id in relations)
            {
                ObjectInfoViewModel.DeleteRelation(id);
            }
        }

        /// <summary>
        /// Detaches the selection handler before disposing the tree so a late event cannot rebuild
        /// the toolbar during teardown.
        /// </summary>
        public void Dispose()
        {
            ObjectsTreeViewModel.SelectedObjectsChanged -= ObjectsTreeViewModelSelectedObjectsChanged;
            ObjectsTreeViewModel.Dispose();
            ObjectInfoViewModel.Dispose();
            
            ToolbarItems.Clear();
        }
    }
}
