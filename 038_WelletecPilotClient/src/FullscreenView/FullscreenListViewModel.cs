/*
 * Object list view model for the fullscreen view that adds preview rendering. Creating the root
 * node builds an XpsPreviewLoader over an XPS-or-PDF part downloader, hands it to the preview root
 * node and subscribes to its RenderCompleted event. Each completed render is posted to the UI
 * thread dispatcher. There the matching child of the current parent receives the preview path.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Controls;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.FullscreenView.PreviewLoader;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Core;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.Client.FullscreenView
{
	public class FullscreenListViewModel : ObjectsListViewModel, IFullscreenListViewModel
	{
		/// <summary>
		/// Null until CreateRootNode runs. A new loader is assigned each time the root node is
		/// created.
		/// </summary>
		public XpsPreviewLoader PreviewLoader { get; private set; }

		public FullscreenListViewModel(
			IViewModelContext viewModelContext,
			ObjectsViewProperties viewProperties,
			INodeViewModelFactory nodeFactory) : base(viewModelContext, viewProperties, nodeFactory)
		{
		}

		public INodeViewModel Parent => CurrentParent;

		/// <summary>
		/// Does nothing while no loader has been created yet.
		/// </summary>
		public void StopRenderPreview()
		{
			PreviewLoader?.Clear();
		}


		private void PreviewLoaderOnRenderCompleted(object sender, PreviewObjectArgs eventArgs)
		{
			_viewModelContext.DialogService.UiThreadDispatcher.BeginInvoke(() =>
			{
				// Finds the child of the current parent whose object id matches the rendered
				// object. Children that are not object nodes, or that do not implement
				// IPreviewSetter, give null.
				var setter = CurrentParent.Children.FirstOrDefault(node =>
				{
					var objectNodeViewModel = node as IObjectNodeViewModel;
					return objectNodeViewModel != null && objectNodeViewModel.Id == eventArgs.ObjectId;
				}) as IPreviewSetter;

				// If no child of the current parent matches, or the preview path is null, no node
				// is changed.
				if (setter != null && eventArgs.PreviewPath != null)
				{
					setter.SetPreview(eventArgs.PreviewPath);
				}
			});
		}

		public ObjectsListViewModel ObjectsListViewModel => this;
		public IListViewNavigation ListViewNavigation => this;

		protected override ObjectsContextMenuBase GetContextMenu()
		{
			return new FullscreenListViewContextMenu(this, _extentions, _context);
		}

		protected override NodeViewModel CreateRootNode(IObject root, IContext context)
		{
			var updatableXpsOrPdfPartDownloader = new UpdatableXpsOrPdfPartDownloader(root.Source, context.GetFileLoadOperationFactory(), context.GetRepository(), new GraphicElementContentFactory(_viewModelContext.DialogService.UiThreadDispatcher), _viewModelContext.DialogService.UiThreadDispatcher);

			PreviewLoader = new XpsPreviewLoader(context.GetRepository(), updatableXpsOrPdfPartDownloader, new XpsPreviewRenderer(), new XpsPreviewFileProvider());
			PreviewLoader.RenderCompleted += PreviewLoaderOnRenderCompleted;

			// The preview root wraps the repository's root object and receives the preview loader.
			// An "available for me" node is appended as an extra child.
			var rootParent = context.GetRepository().GetObject(DObject.RootId);
			RootItem = new PreviewRootNodeViewModel(rootParent, _viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties, PreviewLoader);

			var availableForMeRootItem = new AvailableForMeNodeViewModel(_viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties);
			RootItem.Children.Add(availableForMeRootItem);
			return RootItem;
		}
	}
}
