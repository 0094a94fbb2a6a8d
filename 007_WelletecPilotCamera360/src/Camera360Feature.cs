using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Welletec.Pilot.Camera360.Properties;
using Welletec.Pilot.Camera360.Themes;
using Welletec.Pilot.Client;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.Camera360
{
    /// <summary>
    /// The Camera360 tab of the enterprise edition: an album's plans with capture points and their
    /// 360-degree photos. The tab keeps no state to restore.
    /// </summary>
    public class Camera360Feature : ICamera360TabFeature, ITabStateHandler
    {
        public string TabCaption => Resources.TabButtonCaption;

        public string TabHint => Resources.TabButtonHint;

        public ImageSource TabIcon => Camera360Icons.Instance.Photo360TabIcon;

        public ITabStateHandler TabStateHandler => this;

        public string AlbumTypeName => Camera360SystemTypeNames.PHOTO360_ALBUM;

        public FrameworkElement GetContent(Guid tabId, ITabsService tabsService, IXpsViewerFactory xpsViewerFactory,
            IObjectModifier annotationsModifier, IObjectsRepository repository, IFileProvider fileProvider,
            IObjectCardControlProvider cardProvider, IPilotDialogService dialogService, ITypeConfigurationParser typeConfigurationParser,
            SDK.ITransitionManager transitionManager, ISearchService searchService, IContextThreadDispatcher dispatcher)
        {
            var viewModel = new Camera360ViewModel(
                cameraPositionObservable => new Camera360ViewModelsCreator(xpsViewerFactory, annotationsModifier, repository, fileProvider,
                    cardProvider, typeConfigurationParser, transitionManager, dispatcher, cameraPositionObservable),
                repository, dialogService, searchService);

            var view = new Camera360View(viewModel) { DataContext = viewModel };
            view.toolbarStripe.ItemsSource = viewModel.ToolbarItems;
            view.firstPanoramaControl.DataContext = viewModel.FirstPanorama;
            view.secondPanoramaControl.DataContext = viewModel.SecondPanorama;
            view.xpsViewer.SetBinding(System.Windows.Controls.ContentPresenter.ContentProperty, new Binding("PlanRender.XpsViewerControl"));
            view.zoomInButton.Command = viewModel.PlanRender.ZoomInCommand;
            view.zoomOutButton.Command = viewModel.PlanRender.ZoomOutCommand;
            view.zoomToFitButton.Command = viewModel.PlanRender.ZoomToFitCommand;
            return view;
        }

        public bool TrySaveTabState(Guid tabId, out Guid extensionId, out string state, out string tabTitle)
        {
            extensionId = Guid.Empty;
            state = null;
            tabTitle = null;
            return false;
        }

        public bool TryAddTabAndRestoreState(Guid extensionId, string state, Guid tabId)
        {
            return false;
        }
    }
}
