using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.View;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Service
{
    /// <summary>
    /// Keeps the checked items whole: an item checked for export checks the items it depends on
    /// (the search sets of a schema or a clash journal), and an item unchecked unchecks the items
    /// that depend on it, so nothing is moved that names an item left behind.
    /// </summary>
    public class ConditionDependenciesCheckingManager : IConditionDependenciesCheckingManager
    {
        private readonly ObservableDictionary<Guid, IExportConditionItem> _checkedItems;
        private readonly Dictionary<Guid, IExportConditionItem> _items = new Dictionary<Guid, IExportConditionItem>();
        private readonly Dictionary<Guid, IReadOnlyList<Guid>> _dependencies = new Dictionary<Guid, IReadOnlyList<Guid>>();

        public ConditionDependenciesCheckingManager(ObservableDictionary<Guid, IExportConditionItem> checkedItems)
        {
            _checkedItems = checkedItems;
            _checkedItems.CollectionChanged += CheckedItems_CollectionChanged;
        }

        public void AddItemWithDependencies(IExportConditionItem item, IReadOnlyList<Guid> dependentItemIds)
        {
            _items[item.Id] = item;
            _dependencies[item.Id] = dependentItemIds ?? new List<Guid>();
            if (_checkedItems.ContainsKey(item.Id))
            {
                CheckDependencies(item.Id);
                return;
            }
            // A checked item that named this one before it was loaded.
            if (_dependencies.Any(d => d.Value.Contains(item.Id) && _checkedItems.ContainsKey(d.Key)))
                item.IsChecked = true;
        }

        private void CheckedItems_CollectionChanged(object sender, DictionaryChangedEventArgs<Guid, IExportConditionItem> e)
        {
            if (e.Action == DictionaryChangeAction.Add)
            {
                CheckDependencies(e.Key);
                return;
            }
            foreach (var dependent in _dependencies.Where(d => d.Value.Contains(e.Key)).Select(d => d.Key).ToList())
            {
                if (_items.TryGetValue(dependent, out var item))
                    item.IsChecked = false;
            }
        }

        private void CheckDependencies(Guid id)
        {
            if (!_dependencies.TryGetValue(id, out var dependencies))
                return;
            foreach (var dependency in dependencies)
            {
                if (_items.TryGetValue(dependency, out var item))
                    item.IsChecked = true;
            }
        }
    }
}
