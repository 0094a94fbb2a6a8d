/*
 * Shows an organisation-structure selector whose host window state, splitter sizes and collapsed
 * nodes are saved and restored through SettingsSerializer. Restoring runs when the view loads and
 * is followed by focusing the view. Saving runs on unload and again when the dispatcher starts
 * shutting down. Collapsed nodes are stored as a list of ids gathered by a recursive walk over the
 * view model's tree and are restored by expanding every other node. An attached property makes a
 * button click select its own list row alone, and tree selection changes are forwarded to the view
 * model as node view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector
{    
    /// <summary>
    /// Логика взаимодействия для PositionsSelectorView.xaml
    /// </summary>
    public partial class PositionsSelectorView : ISupportSettingsSerialization
    {
        /// <summary>
        /// Setting this on an element runs the change callback below, which attaches the click
        /// handler to Buttons.
        /// </summary>
        public static readonly DependencyProperty SelectNodeOnPreviewMouseClickProperty =
            DependencyProperty.RegisterAttached(
                "SelectNodeOnPreviewMouseClick",
                typeof(bool),
                typeof(PositionsSelectorView),
                new PropertyMetadata(false, OnSelectNodeOnPreviewMouseClickEnabled));

        public PositionsSelectorView()
        {
            InitializeComponent();          

            Loaded += ViewLoaded;
            Unloaded += (s, a) => SaveState();

            // Subscribes through the WeakEvents helper with a callback that takes the view, so
            // state is also saved when the dispatcher begins shutting down, not only on unload.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
        }

        [SerializableSetting]
        public WindowStateS SavedState
        {
            get
            {
                // Before the view is placed in a window there is no window: the getter then
                // returns a default WindowStateS and the setter does nothing.
                var window = Window.GetWindow(this);
                if (window == null)
                {
                    return new WindowStateS();
                }

                return WindowStateS.GetWindowState(window);
            }
            set
            {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    WindowStateS.ApplyToWindow(window, value);
                }
            }
        }

        [SerializableSetting(Version = 2)]
        public GridInfoS GridInfo
        {
            get => GridInfoS.FromGrid(splittableGrid);
            set => GridInfoS.ApplyToGrid(splittableGrid, value);
        }

        [SerializableSetting(IsUserSpecific = true)]
        public List<int> HiddenNodes
        {
            get
            {
                // Walks the tree from the root. For example, if root child A is expanded and its
                // children B and C are collapsed, the result is [B, C]; children of a collapsed
                // node are never visited.
                var hiddenNodesIds = new List<int>();
                FillHiddenNodes(ViewModel.RootNode, hiddenNodesIds);

                return hiddenNodesIds;
            }
            set
            {
                // Nodes listed as hidden are left as they are rather than collapsed. With [B] from
                // the example, A and C get expanded, B does not, and C's subtree is expanded too.
                ExpandNodes(ViewModel.RootNode, value);
            }
        }

        private void FillHiddenNodes(OrgStructureNodeViewModelBase parent, List<int> result)
        {
            // Children that are not OrgStructureNodeViewModelBase are skipped, and so are their
            // subtrees.
            foreach (var orgUnit in parent.Children.OfType<OrgStructureNodeViewModelBase>())
            {
                if (!orgUnit.ShowChildren)
                {
                    result.Add(orgUnit.Id);
                    continue;
                }

                FillHiddenNodes(orgUnit, result);
            }
        }

        private void ExpandNodes(OrgStructureNodeViewModelBase parent, List<int> hidden)
        {
            // Nodes without a children collection end the recursion here.
            if (parent.Children == null)
            {
                return;
            }
            foreach (var orgUnit in parent.Children.OfType<OrgStructureNodeViewModelBase>())
            {
                if (!hidden.Contains(orgUnit.Id))
                {
                    orgUnit.ShowChildren = true;
                    ExpandNodes(orgUnit, hidden);
                }
            }
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
            Focus();
        }

        /// <summary>
        /// A direct cast, so a DataContext of another type throws, while a null DataContext gives a
        /// null ViewModel.
        /// </summary>
        public PositionsSelectorViewModelBase ViewModel => (PositionsSelectorViewModelBase)DataContext;

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);
        }

        /// <summary>
        /// The name includes the runtime type name of the view model, so it differs from one
        /// selector view model class to another.
        /// </summary>
        public string UniqueName => $"Positions Selector View with {ViewModel?.GetType().Name}";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // An empty default means restoring it expands every node reachable through expanded
            // parents.
            defaultValuesByName["HiddenNodes"] = new List<int>();
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }

        public static void SetSelectNodeOnPreviewMouseClick(DependencyObject element, bool value)
        {
            element.SetValue(SelectNodeOnPreviewMouseClickProperty, value);
        }

        private static void OnSelectNodeOnPreviewMouseClickEnabled(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Only Buttons get the handler; for other elements the property has no effect.
            var btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            // Runs on the preview event, before the button handles the click. It clears the list's
            // selection and selects the row containing the button, so that row becomes the only
            // selected item. Nothing changes unless both an enclosing ListBoxItem and ListBox are
            // found.
            btn.PreviewMouseLeftButtonDown += (s, a) =>
            {
                var item = LayoutHelper.FindParent<ListBoxItem>((DependencyObject)s);
                var list = LayoutHelper.FindParent<ListBox>((DependencyObject)s);
                if (item == null || list == null)
                {
                    return;
                }

                list.SelectedItems.Clear();
                item.IsSelected = true;
            };
        }

        private void OnSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            var treeView = (TreeViewControl)sender;

            // Only selected nodes that implement INodeViewModel are passed on, as a new list.
            ViewModel?.UpdateSelection(treeView.SelectedNodes.OfType<INodeViewModel>().ToList());
        }
    }    
}
