/*
 * Keeps every relation proxy the model parts report, keyed by id, and mirrors into Relations only
 * those that belong to the selected node. UpdateRelationsForNodeAsync rebuilds that list when the
 * selection changes. AddOrUpdateRelation and DeleteRelation patch both the dictionary and the list
 * as proxies arrive or vanish. The two commands act on SelectedRelations, and RefreshView alone
 * makes them re-check whether they can run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;
using Welletec.Pilot.BimViewer.Viewer.Remarks;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
	/// <summary>
	/// The relations tab of the object info panel: the documents attached to the selected node.
	/// Every relation proxy the model parts report is kept; the tab lists those whose
	/// "bimModelPartId" and "bimObjectId" name the selected node, sorted by title.
	/// </summary>
	public class ObjectInfoRelationsViewModel : PropertyChangedBase, IRelationsViewModel
	{
		private readonly ICoordinationModel _coordinationModel;
		private readonly IDialogService _dialogService;
		private readonly IObjectModifier _modifier;
		private readonly IObjectsRepository _repository;
		private readonly IMainViewModel _mainViewModel;
		/// <summary>
		/// Holds proxies for every node, not just the selected one, so a later selection can be
		/// filled from here. A repeated id replaces the older proxy.
		/// </summary>
		private readonly Dictionary<Guid, IDataObject> _relationProxies = new Dictionary<Guid, IDataObject>();
		private ObjectNodeViewModel _selectedNode;

		public ObjectInfoRelationsViewModel(ICoordinationModel coordinationModel, IDialogService dialogService, IObjectModifier modifier,
			IObjectsRepository repository, IMainViewModel mainViewModel)
		{
			_coordinationModel = coordinationModel;
			_dialogService = dialogService;
			_modifier = modifier;
			_repository = repository;
			_mainViewModel = mainViewModel;
			// Navigation needs exactly one selected relation and removal needs at least one. These
			// lambdas are re-read only when RefreshView raises CanExecuteChanged.
			NavigateToCommand = new DelegateCommand(NavigateTo, () => SelectedRelations.Count == 1);
			RemoveRelationCommand = new DelegateCommand(RemoveRelations, () => SelectedRelations.Count > 0);
			// The default WPF view of an ObservableCollection is a ListCollectionView. Setting
			// CustomSort on it orders what the bound list shows without reordering Relations
			// itself.
			if (CollectionViewSource.GetDefaultView(Relations) is ListCollectionView view)
				view.CustomSort = BimRelationsComparer.Instance;
		}

		public ObservableCollection<ObjectRelationItem> Relations { get; } = new ObservableCollection<ObjectRelationItem>();

		public IList SelectedRelations { get; } = new ObservableCollection<object>();

		public ICommand NavigateToCommand { get; }

		public ICommand RemoveRelationCommand { get; }

		/// <summary>
		/// Shows the relations of the node; none for no node (or a multi-selection).
		/// </summary>
		public Task UpdateRelationsForNodeAsync(ObjectNodeViewModel node)
		{
			// Stored before filtering, because IsOfSelectedNode compares against this field. The
			// selection is cleared first so that no item of the old node stays selected.
			_selectedNode = node;
			SelectedRelations.Clear();
			Relations.Clear();
			if (node != null)
			{
				foreach (var proxy in _relationProxies.Values.Where(IsOfSelectedNode))
					Relations.Add(new ObjectRelationItem(proxy, _repository, _dialogService.Dispatcher, this));
			}

			NotifyOfPropertyChange(nameof(Relations));
			return Task.CompletedTask;
		}

		public void AddOrUpdateRelation(IDataObject relation)
		{
			// Stored even when the proxy belongs to another node. A listed relation that still
			// matches is updated in place, and one that now points elsewhere is dropped from the
			// list. An unlisted one is added only if it matches.
			_relationProxies[relation.Id] = relation;
			var item = Relations.FirstOrDefault(x => x.Id == relation.Id);
			if (item != null)
			{
				if (IsOfSelectedNode(relation))
					item.Update(relation);
				else
					Relations.Remove(item);
			}
			else if (IsOfSelectedNode(relation))
			{
				Relations.Add(new ObjectRelationItem(relation, _repository, _dialogService.Dispatcher, this));
			}
		}

		public void DeleteRelation(Guid relationId)
		{
			// An unknown id leaves both collections untouched. A listed item leaves the selection
			// before the list, so the selection holds nothing that is no longer listed.
			_relationProxies.Remove(relationId);
			var item = Relations.FirstOrDefault(x => x.Id == relationId);
			if (item != null)
			{
				SelectedRelations.Remove(item);
				Relations.Remove(item);
			}
		}

		public void RefreshView()
		{
			// Refresh re-applies the custom sort. The commands are raised by hand because changes
			// to SelectedRelations do not reach them.
			CollectionViewSource.GetDefaultView(Relations)?.Refresh();
			((DelegateCommand)NavigateToCommand).RaiseCanExecuteChanged();
			((DelegateCommand)RemoveRelationCommand).RaiseCanExecuteChanged();
		}

		private bool IsOfSelectedNode(IDataObject relation)
		{
			// Both the element id and the model part must match. A missing bimModelPartId
			// attribute, a null value or text that does not parse as a Guid all give false. With
			// no selected node nothing matches.
			if (_selectedNode == null || relation.GetIfcNodeIdFromAttributes() != _selectedNode.ElementId)
				return false;

			return relation.Attributes.TryGetValue("bimModelPartId", out var modelPartId)
				&& Guid.TryParse(modelPartId?.ToString(), out var id) && id == _selectedNode.ModelPartId;
		}

		/// <summary>
		/// Opens the attached document in the client.
		/// </summary>
		private void NavigateTo()
		{
			var item = SelectedRelations.OfType<ObjectRelationItem>().FirstOrDefault();
			// Only the first selected item and its first relation are used. With no relation or no
			// target, nothing is opened.
			var targetId = item?.ProxyDataObject?.Relations.FirstOrDefault()?.TargetId;
			if (targetId.HasValue)
				_dialogService.ShowElement(targetId.Value);
		}

		/// <summary>
		/// Deletes the selected relation proxies; the model parts report them deleted.
		/// </summary>
		private void RemoveRelations()
		{
			var items = SelectedRelations.OfType<ObjectRelationItem>().Where(x => x.Id.HasValue).ToList();
			// Items without an id are skipped. The confirmation result is compared with true, so
			// only an explicit yes proceeds. The prompt lists the titles one per line.
			if (items.Count == 0 || _dialogService.AskDeleteConfirmation(string.Join(Environment.NewLine, items.Select(x => x.Title))) != true)
				return;

			foreach (var item in items)
				_modifier.DeleteById(item.Id.Value);
			// All deletions are sent together in one Apply after the loop.
			_modifier.Apply();
		}
	}
}
