/*
 * Maps each registered comparator to its tab and uses that map to set or clear the tabs' compare
 * flags and to pass tab creation and activation to the tabs service. Each comparator has at most
 * one entry, since AddTab overwrites.
 */
using Welletec.Pilot.Client.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Compare
{
    public class TabProvider : IComparableTabProvider
    {
        private readonly ITabsService _tabService;
        private readonly Dictionary<IModelComparator, ITab> _openedTabsWithDocs;

        public TabProvider(ITabsService service)
        {
            _tabService = service;
            _openedTabsWithDocs = new Dictionary<IModelComparator, ITab>();
        }

        public void AddTab(IModelComparator doc, ITab tab)
        {
            _openedTabsWithDocs[doc] = tab;
        }

        public void CreateNewTab(Tuple<Guid, DateTime?> objectId)
        {
            _tabService.AddNewTabForComparing(objectId);
        }

        public Dictionary<IModelComparator, ITab> GetOpenedTabs()
        {
            return _openedTabsWithDocs;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a comparator that never registered.
        /// </summary>
        public void SetComparingForTab(IModelComparator comparableXpsPreviewModel)
        {
            _openedTabsWithDocs[comparableXpsPreviewModel].IsInCompare = true;
        }

        public void CancelComparingForAllTabs()
        {
            // Every registered comparator gets OnExitCompareMode and its tab's flag cleared,
            // whether or not it was comparing.
            for (var i = 0; i < _openedTabsWithDocs.Count; i++)
            {
                var keyValuePair = _openedTabsWithDocs.ElementAt(i);
                keyValuePair.Key.OnExitCompareMode();
                keyValuePair.Value.IsInCompare = false;
            }
        }

        /// <summary>
        /// Both comparators must be registered, otherwise the lookup throws.
        /// </summary>
        public void ActivateTabRelativelyAnother(IModelComparator callingFrom, IModelComparator callingTo)
        {
            _tabService.ActivateTabRelativelyAnother(_openedTabsWithDocs[callingFrom], _openedTabsWithDocs[callingTo]);
        }

        /// <summary>
        /// Clears the tab's flag before dropping the entry; an unknown comparator is ignored.
        /// </summary>
        public void RemoveTab(IModelComparator comparable)
        {
            if (_openedTabsWithDocs.ContainsKey(comparable))
                _openedTabsWithDocs[comparable].IsInCompare = false;
            _openedTabsWithDocs.Remove(comparable);
        }

    }
}
