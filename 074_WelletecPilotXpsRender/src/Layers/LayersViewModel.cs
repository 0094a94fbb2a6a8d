/*
 * Backs the layers tab. It loads the document's layer list from an ITilesManager, builds a
 * parent/child tree from each layer's depth, and sends visibility changes back to the tiles
 * manager before asking the caller to redraw. Load queues its work on the dispatcher. The shared
 * counter _request is bumped by every load and every visibility change, so only the newest reply
 * is applied to Layers. Visibility edits are applied to the items first and then overwritten by
 * the state the tiles manager returns. It also supplies the tab title, icon and filter state used
 * by the tab and filtering UI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.TileRender;
using log4net;

namespace Welletec.Pilot.XpsRender.Layers
{
    public class LayersViewModel : PropertyChangedBase, ICompactTabItem, IFilteredViewModel
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LayersViewModel));
        private ITilesManager _tilesManager;
        private Action _redraw;
        private bool _hasLayers;
        private System.Collections.IList _selectedLayers;
        private string _filter;
        private bool _isFiltrationResultEmpty;
        private IEnumerable<string> _searchWords;
        /// <summary>
        /// This counter is incremented by each load and each visibility request. A reply is applied
        /// only if the counter still equals the value captured when that request started.
        /// </summary>
        private int _request;

        public LayersViewModel(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public ObservableCollection<LayerItemViewModel> Layers { get; } = new ObservableCollection<LayerItemViewModel>();

        public bool HasLayers
        {
            get => _hasLayers;
            private set
            {
                _hasLayers = value;
                NotifyOfPropertyChange(nameof(HasLayers));
            }
        }

        /// <summary>
        /// The view sets this to the list's current selection. It is write-only here and is read by
        /// ChangeVisibility and ToggleSelected.
        /// </summary>
        public System.Collections.IList SelectedLayers
        {
            set => _selectedLayers = value;
        }

        public string Filter
        {
            get => _filter;
            set
            {
                _filter = value;
                NotifyOfPropertyChange(nameof(Filter));
            }
        }

        public bool IsFiltrationResultEmpty
        {
            get => _isFiltrationResultEmpty;
            set
            {
                _isFiltrationResultEmpty = value;
                NotifyOfPropertyChange(nameof(IsFiltrationResultEmpty));
            }
        }

        public IFilterRule FilterRule { get; set; } = new LayerFilterRule();

        public IEnumerable<string> SearchWords
        {
            get => _searchWords;
            set
            {
                _searchWords = value;
                NotifyOfPropertyChange(nameof(SearchWords));
            }
        }

        public string Title => Resources.Layers;

        public string CounterText => null;

        public ImageSource Icon => Icons.Instance.LayersTabIcon;

        public bool IsCounterHighlighted => false;

        public void Load(ITilesManager tilesManager, Action redraw)
        {
            // Queued on the dispatcher, so the tree and the observable Layers collection are
            // changed from that dispatcher's context.
            _dispatcher.BeginInvoke(new Action(() => LoadAsync(tilesManager, redraw)));
        }

        private async void LoadAsync(ITilesManager tilesManager, Action redraw)
        {
            _tilesManager = tilesManager;
            _redraw = redraw;
            var request = ++_request;
            // The list is cleared at once so a previous document's layers don't linger while
            // loading. A null tiles manager leaves the list empty and HasLayers false.
            Fill(Array.Empty<DocumentLayer>());
            if (tilesManager == null)
                return;

            try
            {
                var layers = await tilesManager.GetLayersAsync();
                // If Load runs again while this call is waiting, request is 1 but _request is 2,
                // and the stale list is dropped.
                if (request == _request)
                {
                    Fill(layers);
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to read document layers", e);
            }
        }

        internal void ChangeVisibility(LayerItemViewModel item, bool visible)
        {
            // When the changed item is part of a multi-selection, the value goes to every
            // toggleable selected layer; otherwise it goes to this item only.
            var items = _selectedLayers != null && _selectedLayers.Count > 1 && _selectedLayers.Contains(item)
                ? _selectedLayers.OfType<LayerItemViewModel>().Where(layer => layer.CanToggle).ToList()
                : new List<LayerItemViewModel> { item };

            SetVisible(items, visible);
        }

        public void ToggleSelected()
        {
            var items = _selectedLayers?.OfType<LayerItemViewModel>().Where(layer => layer.CanToggle).ToList();
            if (items == null || items.Count == 0)
                return;

            // The new state is the inverse of the first item's. For example, in a selection where
            // the first layer is visible and the others are hidden, all of them are hidden.
            SetVisible(items, !items[0].IsVisible);
        }

        private async void SetVisible(IReadOnlyList<LayerItemViewModel> items, bool visible)
        {
            // Captured so that, after the await, a reply meant for a tiles manager that Load has
            // since replaced can be recognised.
            var tilesManager = _tilesManager;
            if (tilesManager == null)
                return;

            // The items are updated before the call returns, so the checkboxes react at once.
            foreach (var item in items)
            {
                item.Update(visible);
            }

            var indexes = items.Select(item => item.Index).ToList();
            var request = ++_request;
            try
            {
                var layers = await tilesManager.SetLayersVisibleAsync(indexes, visible);
                // The reply is ignored, with no redraw, if another tiles manager was loaded in the
                // meantime.
                if (!ReferenceEquals(tilesManager, _tilesManager))
                    return;

                // A newer request suppresses this reply's list update, but the redraw below still
                // runs.
                if (request == _request)
                {
                    Update(layers);
                }
                _redraw?.Invoke();
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to change visibility of layers " + string.Join(", ", indexes), e);
            }
        }

        private void Fill(IReadOnlyList<DocumentLayer> layers)
        {
            var items = new List<LayerItemViewModel>(layers.Count);
            var ancestors = new List<LayerItemViewModel>();
            foreach (var layer in layers)
            {
                var item = new LayerItemViewModel(layer, this);
                // Ancestors act as a stack of the current path. Entries at the same depth or
                // deeper are popped before linking. For depths 0,1,1,0, both depth-1 layers become
                // children of the first layer and the last layer is a root.
                while (ancestors.Count > 0 && ancestors[ancestors.Count - 1].Depth >= item.Depth)
                {
                    ancestors.RemoveAt(ancestors.Count - 1);
                }

                item.SetParent(ancestors.Count > 0 ? ancestors[ancestors.Count - 1] : null);
                ancestors.Add(item);
                items.Add(item);
            }

            // Layers is refilled only after the whole tree is linked.
            Layers.Clear();
            foreach (var item in items)
            {
                Layers.Add(item);
            }
            HasLayers = Layers.Count > 0;
        }

        private void Update(IReadOnlyList<DocumentLayer> layers)
        {
            // A different count means the layer set changed, so the tree is rebuilt. Otherwise
            // visibility is copied by position, which relies on the tiles manager returning layers
            // in the same order.
            if (layers.Count != Layers.Count)
            {
                Fill(layers);
                return;
            }

            for (var i = 0; i < layers.Count; i++)
            {
                Layers[i].Update(layers[i].IsVisible);
            }
        }
    }
}
