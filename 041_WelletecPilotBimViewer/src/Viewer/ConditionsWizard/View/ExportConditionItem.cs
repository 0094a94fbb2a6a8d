/*
 * Builds one node of the export tree lazily. An item starts without an object; LoadAsync gives it
 * one, registers it with the dependencies manager, then fetches its children. Only children of the
 * condition types are kept, each as a new item loaded the same way, so the whole tree loads
 * recursively. Every item in a tree shares one checked items dictionary and one dependencies
 * manager. Checking or unchecking any node adds or removes its object id there, and
 * ChangeSelectionStatusForAll pushes one state down a subtree. Children start with their parent's
 * check state and record it once their own object is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Service;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.View
{
    /// <summary>
    /// A model-check rule, clash journal, search set or one of their folders in the export tree.
    /// A checked item stands in the shared checked items under its object's id; its children are
    /// loaded with it and take its check state. Schemas name their applicability and requirement
    /// search sets, clash journals their two sides: these are handed to the dependencies manager.
    /// </summary>
    public class ExportConditionItem : PropertyChangedBase, IExportConditionItem
    {
        protected readonly IObjectsRepository _repository;
        protected readonly IDialogService _dialogService;
        private readonly IJournalsTypeProvider _journalsTypeProvider;
        /// <summary>
        /// Keyed by object id, so two nodes showing the same object share one entry: the later
        /// check writes it, and unchecking either node removes it.
        /// </summary>
        private readonly ObservableDictionary<Guid, IExportConditionItem> _checkedItems;
        private readonly IConditionDependenciesCheckingManager _dependenciesCheckingManager;
        private readonly TreeNodesCollection<ExportConditionItem> _children;
        private bool _isChecked;
        private bool _showChildren;
        private bool _isVisible = true;
        private bool _isLoading;

        public ExportConditionItem(IDataObject source, IObjectsRepository repository, IDialogService dialogService, IJournalsTypeProvider journalsTypeProvider,
            ObservableDictionary<Guid, IExportConditionItem> checkedItems, IConditionDependenciesCheckingManager dependenciesCheckingManager)
        {
            _repository = repository;
            _dialogService = dialogService;
            _journalsTypeProvider = journalsTypeProvider;
            _checkedItems = checkedItems;
            _dependenciesCheckingManager = dependenciesCheckingManager;
            _children = new TreeNodesCollection<ExportConditionItem>(this);
            Source = source;
        }

        /// <summary>
        /// Guid.Empty until LoadAsync supplies an object.
        /// </summary>
        public Guid Id => Source?.Id ?? Guid.Empty;

        public string Name => Source?.DisplayName ?? string.Empty;

        /// <summary>
        /// Empty both when the description attribute is absent and when its value is null.
        /// </summary>
        public string Description => Source != null && Source.Attributes.TryGetValue("description", out var description) ? description?.ToString() ?? string.Empty : string.Empty;

        /// <summary>
        /// Null until LoadAsync supplies an object.
        /// </summary>
        public ImageSource Icon => Source == null ? null : ByteImageConverter.Convert(Source.Type.SvgIcon);

        public IDataObject Source { get; private set; }

        public virtual bool IsRoot => false;

        public ITreeNode Parent { get; set; }

        ITreeNodesCollection<ITreeNode> ITreeNode.Children => _children;

        public IEnumerable<ExportConditionItem> Children => _children;

        public bool HasChildren => _children.Count > 0;

        public bool ShowExpander => HasChildren;

        public bool ShowChildren
        {
            get => _showChildren;
            set
            {
                if (value == _showChildren) return;
                _showChildren = value;
                NotifyOfPropertyChange(nameof(ShowChildren));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public bool CanBeChecked => true;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Setting the same value again leaves the dictionary and its notifications
                // untouched.
                if (value == _isChecked) return;
                _isChecked = value;
                // The dictionary is updated before the notification, so IsChecked handlers already
                // see the new entry.
                UpdateCheckedItems();
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        public bool IsHighlighted { get; set; }

        /// <summary>
        /// Reaches only the children created so far; children added later take the parent's state
        /// when they are created.
        /// </summary>
        public void ChangeSelectionStatusForAll(bool status)
        {
            IsChecked = status;
            foreach (var child in _children)
                child.ChangeSelectionStatusForAll(status);
        }

        /// <summary>
        /// Takes the object the item shows, tells the dependencies manager what it names, and
        /// loads the children of the condition types.
        /// </summary>
        protected async Task LoadAsync(IDataObject source)
        {
            // A null object leaves the item empty and unregistered.
            if (source == null)
                return;
            Source = source;
            // Id, Name, Description and Icon all derive from Source, so every binding is
            // refreshed.
            NotifyOfAllPropertiesChanged();
            // A check state set before the object arrived, such as one inherited from the parent,
            // is recorded now that the item has an id.
            UpdateCheckedItems();
            // Registered even when the object names no search sets, in which case the list is
            // empty.
            _dependenciesCheckingManager.AddItemWithDependencies(this, GetDependencies(source));
            // A leaf object never shows the loading state.
            if (!source.Children.Any())
                return;

            IsLoading = true;
            var typeIds = ConditionTypeIds();
            // All children are fetched in one call; objects of types outside the condition types
            // are then skipped.
            var objects = await _repository.GetObjectsAsync(source.Children.ToArray(), _dialogService.Dispatcher);
            var loads = new List<Task>();
            foreach (var dataObject in objects.Where(o => typeIds.Contains(o.Type.Id)))
            {
                // Created with no object, so setting IsChecked here does not touch the dictionary
                // until the child's own LoadAsync runs.
                var child = new ExportConditionItem(null, _repository, _dialogService, _journalsTypeProvider, _checkedItems, _dependenciesCheckingManager) { IsChecked = IsChecked };
                // Added before its load starts, so the node appears in the tree at once and fills
                // in later.
                _children.Add(child);
                loads.Add(child.LoadAsync(dataObject));
            }
            // Cleared once the direct children exist, not when their own subtrees finish loading.
            IsLoading = false;
            NotifyOfPropertyChange(nameof(HasChildren));
            NotifyOfPropertyChange(nameof(ShowExpander));
            // Children load concurrently, and the returned task completes only when the whole
            // subtree has loaded.
            await Task.WhenAll(loads);
        }

        private void UpdateCheckedItems()
        {
            // An item whose object is not loaded yet has no id to stand under.
            if (Source == null)
                return;
            if (_isChecked)
                _checkedItems[Id] = this;
            else
                _checkedItems.Remove(Id);
        }

        private HashSet<int> ConditionTypeIds()
        {
            return new HashSet<int>(new[]
            {
                _journalsTypeProvider.GetAnalyticSchemaType(), _journalsTypeProvider.GetAnalyticSchemaFolderType(),
                _journalsTypeProvider.GetJournalType(), _journalsTypeProvider.GetJournalFolderType(),
                _journalsTypeProvider.GetSearchSetType(), _journalsTypeProvider.GetSearchSetTFolderType(),
                _journalsTypeProvider.GetCollisionJournalType(), _journalsTypeProvider.GetCollisionJournalFolderType()
            }.Where(t => t != null).Select(t => t.Id));
        }

        /// <summary>
        /// The search sets a schema checks (applicability, requirements) or a clash journal
        /// compares (its two sides), as the export reads them.
        /// </summary>
        private static IReadOnlyList<Guid> GetDependencies(IDataObject source)
        {
            // For example, a schema whose bimMCApplicability and bimMCRequirement relations both
            // target search set S yields S once, because of Distinct.
            return source.Relations
                .Where(r => r.Name.StartsWith("bimMCApplicability") || r.Name.StartsWith("bimMCRequirement") ||
                            r.Name.StartsWith("bimRelationA") || r.Name.StartsWith("bimRelationB"))
                .Select(r => r.TargetId).Distinct().ToList();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
