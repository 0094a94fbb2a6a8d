/*
 * Code-behind of the reference-book dialog. On load it wires the tree's highlight rule and
 * double-click handler, restores the saved window state and moves focus into the view. On unload
 * or dispatcher shutdown it saves the state again once an owner window is known. The search box
 * filters the tree as its text changes, and F3 jumps to the next match. A double-click on a
 * checkable object node checks it and submits through ReferenceBookViewModel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;


namespace Welletec.Pilot.Client.Dialogs.ReferenceBook
{
    /// <summary>
    ///     Interaction logic for ReferenceBookView.xaml
    /// </summary>
    public partial class ReferenceBookView : UserControl, ISupportSettingsSerialization
    {
        private Window _ownerWindow;

        public ReferenceBookView()
        {
            InitializeComponent();

            Loaded += ViewLoaded;
            // State is saved both on Unloaded and on dispatcher shutdown, so it is written whether
            // the dialog closes or the application exits with it open.
            Unloaded += (s, a) => SaveState();
            WeakEvents.SubscribeShutdownStarted<ReferenceBookView>(Dispatcher, this,
                o => o.SaveState());
        }

        public ICommand FocusSearchBoxCommand
        {
            get
            {
                // Each read of the property returns a new DelegateCommand that focuses the search
                // box.
                return new DelegateCommand(() => searchEdit.Focus());
            }
        }

        [SerializableSetting(StoreKind.All)]
        public WindowStateS SavedState { get; set; }

        private void SaveState()
        {
            // Until the first load has found the owner window, there is nothing to measure, so
            // settings stay untouched.
            if (_ownerWindow == null)
            {
                return;
            }

            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            referenceBookTreeView.treeViewControl.HighlightOnlyFilterRule = new ReferenceBookItemHighlightFilterRule();
            referenceBookTreeView.treeViewControl.ItemDoubleClick += ItemDoubleClick;

            _ownerWindow = LayoutHelper.FindParent<Window>(this);

            SettingsSerializer.Current.Restore(this);
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);

            // Deferred to Background priority so activation and focus happen after pending loading
            // work.
            Dispatcher.RunAsync(
                    () =>
                    {
                        _ownerWindow?.Activate();
                        Focus();
                        MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    },
                    System.Windows.Threading.DispatcherPriority.Background);
        }

        private void ItemDoubleClick(object sender, TreeNodeEventArgs e)
        {
            ReferenceBookObjectNodeViewModel node = e.Node as ReferenceBookObjectNodeViewModel;

            // Only a checkable object node submits, and only when the OK button has a command
            // bound. The node is added to CheckedNodes if absent, so the double-clicked object is
            // among the submitted items; the Contains test avoids a duplicate entry.
            if (node != null && node.CanBeChecked && okCancelButtonsPanel.OkCommand != null)
            {
                var dataContext = (ReferenceBookViewModel)DataContext;

                if (!dataContext.CheckedNodes.Contains(node))
                {
                    dataContext.CheckedNodes.Add(node);
                }

                dataContext.SubmitCommand.Execute(null);
            }
        }

        public string UniqueName
        {
            get { return "Reference Book View"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }

        private void SearchEditOnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change replaces the tree's filter with the box's full text.
            referenceBookTreeView.treeViewControl.Filter = ((Welletec.Pilot.Theme.Controls.ButtonEdit)sender).Text;
        }

        private void SearchEditOnKeyUp(object sender, KeyEventArgs e)
        {
            // F3 on key up advances to the next item matching the current filter.
            if (e.Key == Key.F3)
            {
                referenceBookTreeView.treeViewControl.FilterNextCommand.Execute();
            }
        }
    }
}
