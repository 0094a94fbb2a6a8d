/*
 * View model for one document layer row. The constructor copies the layer's index, name, kind,
 * lock state and depth, and the class exposes kind checks and toggle permissions for binding. Tree
 * links are set afterwards through SetParent. Visibility has two paths. The public setter, used by
 * bindings, notifies and then forwards the change to the owning LayersViewModel. Update only
 * stores the value and notifies, so results coming back from the owner don't start another
 * request.
 */
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Layers
{
    public class LayerItemViewModel : PropertyChangedBase
    {
        private const double INDENT = 16;
        private readonly LayersViewModel _owner;
        private readonly List<LayerItemViewModel> _children = new List<LayerItemViewModel>();
        private bool _isVisible;

        public LayerItemViewModel(DocumentLayer layer, LayersViewModel owner)
        {
            _owner = owner;
            _isVisible = layer.IsVisible;
            Index = layer.Index;
            Name = layer.Name;
            Kind = layer.Kind;
            IsLocked = layer.IsLocked;
            Depth = layer.Depth;
            // Each depth level indents by 16, so a layer at depth 2 gets a left margin of 32.
            Indent = new Thickness(layer.Depth * INDENT, 0, 0, 0);
        }

        public int Index { get; }

        public string Name { get; }

        public DocumentLayerKind Kind { get; }

        public int Depth { get; }

        public Thickness Indent { get; }

        public LayerItemViewModel Parent { get; private set; }

        public IReadOnlyList<LayerItemViewModel> Children => _children;

        public bool IsLocked { get; }

        public bool CanChange => !IsLocked;

        /// <summary>
        /// Labels and locked layers are skipped by multi-selection toggling and by the Space key.
        /// </summary>
        public bool CanToggle => !IsLocked && !IsLabel;

        public bool IsCheckbox => Kind == DocumentLayerKind.Checkbox;

        public bool IsRadio => Kind == DocumentLayerKind.Radio;

        public bool IsLabel => Kind == DocumentLayerKind.Label;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
                // The owner may apply the same value to the whole selection, and it also sends the
                // change to the tiles manager.
                _owner.ChangeVisibility(this, value);
            }
        }

        internal void SetParent(LayerItemViewModel parent)
        {
            Parent = parent;
            // A null parent marks a root item. A non-null parent also gets this item appended to
            // its child list, which the filter's descendant search reads.
            parent?._children.Add(this);
        }

        internal void Update(bool isVisible)
        {
            if (_isVisible == isVisible)
            {
                return;
            }

            _isVisible = isVisible;
            NotifyOfPropertyChange(nameof(IsVisible));
        }
    }
}
