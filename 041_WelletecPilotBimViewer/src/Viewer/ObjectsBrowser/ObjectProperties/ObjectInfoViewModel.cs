/*
 * Drives the object information panel from the tree selection. Each selection change passes one
 * node into the properties, materials, coordination and relations view models, or null when zero
 * or several objects are selected. It then refreshes the panel visibility flags. The three
 * property view models come from the factory and differ in attribute source and in which kind of
 * set they show. Relation additions and deletions go straight to the relations view model.
 */
using System;
using System.Linq;

using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using System.Windows.Controls;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
	public class ObjectInfoViewModel : PropertyChangedBase, IDisposable
	{
		private readonly IObjectsTree _objectsTree;
		private object _selectedTabItem;
		private int _selectedTabIndex;

		public ObjectInfoViewModel(IObjectsTree objectsTree, IObjectInfoViewModelsFactory objectInfoViewModelsFactory)
		{
			_objectsTree = objectsTree;
			// Selection changes are what trigger every refresh of the child view models.
			_objectsTree.SelectedObjectsChanged += OnSelectedObjectsChanged;
			ObjectInfoRelationsViewModel = objectInfoViewModelsFactory.CreateRelationsViewModel();
			ObjectInfoPropertiesViewModel = objectInfoViewModelsFactory.CreatePropertiesViewModel();
			ObjectInfoMaterialsViewModel = objectInfoViewModelsFactory.CreateMaterialsViewModel();
			ObjectInfoCoordinationViewModel = objectInfoViewModelsFactory.CreateCoordinationViewModel();
		}

		public object SelectedTabItem
		{
			get => _selectedTabItem;
			set
			{
				_selectedTabItem = value;
				NotifyOfPropertyChange(nameof(SelectedTabItem));
			}
		}

		public int SelectedTabIndex
		{
			get => _selectedTabIndex;
			set
			{
				_selectedTabIndex = value;
				NotifyOfPropertyChange(nameof(SelectedTabIndex));
			}
		}

		public ObjectInfoRelationsViewModel ObjectInfoRelationsViewModel { get; }
		public ObjectInfoPropertiesViewModel ObjectInfoPropertiesViewModel { get; }
		public ObjectInfoPropertiesViewModel ObjectInfoMaterialsViewModel { get; }
		public ObjectInfoPropertiesViewModel ObjectInfoCoordinationViewModel { get; }

		/// <summary>
		/// True only with exactly one selected object and at least one child list holding entries.
		/// </summary>
		public bool IsPropertiesPanelVisible =>
			(ObjectInfoPropertiesViewModel.Properties.Any()
			 || ObjectInfoMaterialsViewModel.Properties.Any()
			 || ObjectInfoCoordinationViewModel.Properties.Any()
			 || ObjectInfoRelationsViewModel.Relations.Any())
			 && _objectsTree.SelectedObjects.Count == 1;

		/// <summary>
		/// The coordination panel shows only for a single selected node that is a model part.
		/// </summary>
		public bool IsCoordinationPanelVisible =>
			_objectsTree.SelectedObjects.Count == 1
			&& _objectsTree.SelectedObjects[0].IsModelPart;

		/// <summary>
		/// Zero or several selected objects map to null, which the child view models take as no
		/// node. The relations update is started without awaiting, so the visibility notifications
		/// below can fire before relations finish loading.
		/// </summary>
		private void OnSelectedObjectsChanged(object sender, EventArgs e)
		{
			var vm = _objectsTree.SelectedObjects.Count == 1
				? _objectsTree.SelectedObjects.FirstOrDefault()
				: null;
			ObjectInfoPropertiesViewModel.UpdatePropertiesForNode(vm);
			ObjectInfoMaterialsViewModel.UpdatePropertiesForNode(vm);
			ObjectInfoCoordinationViewModel.UpdatePropertiesForNode(vm);
			ObjectInfoRelationsViewModel.UpdateRelationsForNodeAsync(vm);
			NotifyOfPropertyChange(nameof(IsPropertiesPanelVisible));
			NotifyOfPropertyChange(nameof(IsCoordinationPanelVisible));
			// If the selected tab is a TabItem that is no longer visible after the update, the
			// first tab is selected instead.
			if (SelectedTabItem is TabItem tabItem && tabItem.Visibility != System.Windows.Visibility.Visible)
				SelectedTabIndex = 0;
		}

		public void AddOrUpdateRelation(IDataObject relation)
		{
			ObjectInfoRelationsViewModel.AddOrUpdateRelation(relation);
		}

		public void DeleteRelation(Guid relationId)
		{
			ObjectInfoRelationsViewModel.DeleteRelation(relationId);
		}

		/// <summary>
		/// Disposes the three property view models.
		/// </summary>
		public void Dispose()
		{
			ObjectInfoPropertiesViewModel.Dispose();
			ObjectInfoMaterialsViewModel.Dispose();
			ObjectInfoCoordinationViewModel.Dispose();
		}
	}
}
