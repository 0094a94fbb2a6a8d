/*
 * Code-behind of the organisation structure tree: it stores which nodes are collapsed through the
 * settings serializer, saving on unload and when dispatcher shutdown starts and restoring on load,
 * and it passes tree events to the view model. AllowChecking picks the mode: when it is on, only
 * checkbox events update SelectedOrgUnits, and when it is off, only selection events do.
 * HiddenNodes is the stored setting, and its getter and setter walk the tree from the root.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure.Pilot;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.SharingSettings.OrgStructure
{
    public partial class OrgStructureView : ISupportSettingsSerialization, ITitleProvider
    {
        private string _title = ClientCore.Properties.Resources.OrganisationStructure;

        public OrgStructureView()
        {
            InitializeComponent();
            Loaded += ViewLoaded;
            Unloaded += ViewUnloaded;
            Dispatcher.SubscribeShutdownStarted(this, t => t.SaveState());
        }

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);
        }

        private void ViewUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SaveState();
        }

        private void ViewLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
        }

        private void OnSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            if (ViewModel.AllowChecking)
                return;

            // Selection replaces the whole list; selected nodes that are not org units are
            // dropped.
            ViewModel.SelectedOrgUnits = e.SelectedNodes.OfType<OrgStructureNodeViewModel>().ToList();
            ViewModel.OnSelectionChanged();
        }

        private void OnCheckedNodesChanged(object sender, TreeNodeEventArgs e)
        {
            if (!ViewModel.AllowChecking)
                return;

            var viewModel = e.Node as OrgStructureNodeViewModel;
            if (viewModel == null)
                return;

            // A node counts only when checked with its checkbox enabled; any other state removes
            // it, and removing an absent node does nothing.
            if (viewModel.IsChecked && viewModel.IsCheckBoxEnabled)
                ViewModel.SelectedOrgUnits.Add(viewModel);
            else
                ViewModel.SelectedOrgUnits.Remove(viewModel);

            ViewModel.OnSelectionChanged();
        }

        /// <summary>
        /// Records only the topmost collapsed nodes: a collapsed node's id is added and its subtree
        /// is not visited.
        /// </summary>
        private void FillHiddenNodes(OrgStructureNodeViewModelBase parent, List<int> result)
        {
            foreach (var node in parent.Children.OfType<OrgStructureNodeViewModelBase>())
            {
                if (!node.ShowChildren)
                    result.Add(node.Id);
                else
                    FillHiddenNodes(node, result);
            }
        }

        /// <summary>
        /// Expands every node not listed and descends into it; a listed node keeps its state and
        /// its subtree is left alone.
        /// </summary>
        private void ExpandNodes(OrgStructureNodeViewModelBase parent, List<int> hidden)
        {
            if (parent.Children == null)
                return;

            foreach (var node in parent.Children.OfType<OrgStructureNodeViewModelBase>())
            {
                if (!hidden.Contains(node.Id))
                {
                    node.ShowChildren = true;
                    ExpandNodes(node, hidden);
                }
            }
        }

        [SerializableSetting(Kind = StoreKind.Settings, IsUserSpecific = true)]
        public List<int> HiddenNodes
        {
            get
            {
                var hidden = new List<int>();
                FillHiddenNodes(ViewModel.RootNode, hidden);
                return hidden;
            }
            set { ExpandNodes(ViewModel.RootNode, value); }
        }

        public OrgStructureViewModel ViewModel
        {
            // Casts DataContext, so a DataContext of another type throws InvalidCastException on
            // first use.
            get { return (OrgStructureViewModel)DataContext; }
        }

        public string UniqueName
        {
            get { return "Organisation Structure View"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName["HiddenNodes"] = new List<int>();
        }

        /// <summary>
        /// Stored values are never converted: every call returns false and leaves value unchanged.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
    }
}
