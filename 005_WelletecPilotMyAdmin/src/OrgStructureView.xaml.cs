/*
 * Code-behind for the org structure tree view, saving its expand and check state through
 * SettingsSerializer. State is restored on Loaded and saved on Unloaded and again when the
 * dispatcher starts shutting down. Tree events update the view model's SelectedOrgUnits: plain
 * selection when AllowChecking is off, check-box toggling when it is on, and each update is
 * followed by OnSelectionChanged. Expansion is stored as the Ids of collapsed nodes rather than
 * expanded ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.MyAdmin
{
    public partial class OrgStructureView: ISupportSettingsSerialization, ITitleProvider
    {
        private string _title = Properties.Resources.OrganizationalStructure;

        public OrgStructureView()
        {
            InitializeComponent();
            Loaded += ViewLoaded;
            Unloaded += ViewUnloaded;
            this.Dispatcher.SubscribeShutdownStarted(this, o =>
            {
                o.SaveState();
            });
        }

        /// <summary>
        /// Stored per user in the database. Reading walks the tree from RootNode, and writing
        /// expands every node not listed, so both need the view model as DataContext.
        /// </summary>
        [SerializableSetting(Kind = StoreKind.Database, IsUserSpecific = true)]
        public List<int> HiddenNodes
        {
            get
            {
                var result = new List<int>();
                FillHiddenNodes(ViewModel.RootNode, result);
                return result;
            }
            set { ExpandNodes(ViewModel.RootNode, value); }
        }

        /// <summary>
        /// Reads as the Ids of SelectedOrgUnits, or an empty list when there is no view model;
        /// writing checks the matching nodes and expands their ancestors.
        /// </summary>
        public List<int> CheckedNodes
        {
            get { return ViewModel?.SelectedOrgUnits?.Select(x => x.Id).ToList() ?? new List<int>(); }
            set { CheckNodes(ViewModel.RootNode, value); }
        }

        public void SelectAndScrollToNode(INodeViewModel node, bool setFocus)
        {
            treeViewControl.SelectAndScrollToNode(node, setFocus);
        }

        public OrgStructureViewModel ViewModel
        {
            get { return (OrgStructureViewModel)DataContext; }
        }

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);
        }

        private void ViewUnloaded(object sender, RoutedEventArgs e)
        {
            SaveState();
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
        }

        #region service

        /// <summary>
        /// Ignored in checking mode, where OnCheckedNodesChanged owns the selection; here the whole
        /// selection is replaced.
        /// </summary>
        private void OnSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            if (ViewModel.AllowChecking)
                return;

            ViewModel.SelectedOrgUnits = e.SelectedNodes.OfType<IOrgStructureNodeViewModel>().ToList();
            ViewModel.OnSelectionChanged();
        }

        private void OnCheckedNodesChanged(object sender, TreeNodeEventArgs e)
        {
            if (!ViewModel.AllowChecking)
                return;

            // Adds or removes by the node's current IsChecked, so the same handler serves both a
            // toggle and a double-click.
            if (e.Node.IsChecked)
                ViewModel.SelectedOrgUnits.Add(e.Node as IOrgStructureNodeViewModel);
            else
                ViewModel.SelectedOrgUnits.Remove(e.Node as IOrgStructureNodeViewModel);

            ViewModel.OnSelectionChanged();
        }

        private void OnItemDoubleClick(object sender, TreeNodeEventArgs e)
        {
            OnCheckedNodesChanged(sender, e);
        }

        /// <summary>
        /// A collapsed node is recorded and its subtree skipped; expanded A with collapsed child B
        /// yields only B's Id.
        /// </summary>
        private void FillHiddenNodes(OrgStructureNodeViewModelBase parent, List<int> result)
        {
            foreach (var child in parent.Children.OfType<OrgStructureNodeViewModelBase>())
            {
                if (!child.ShowChildren)
                    result.Add(child.Id);
                else
                    FillHiddenNodes(child, result);
            }
        }

        /// <summary>
        /// Nodes listed as hidden are left as they are, along with their whole subtree, mirroring
        /// FillHiddenNodes.
        /// </summary>
        private void ExpandNodes(OrgStructureNodeViewModelBase parent, List<int> hidden)
        {
            if (parent.Children == null)
                return;

            foreach (var child in parent.Children.OfType<OrgStructureNodeViewModelBase>())
            {
                if (!hidden.Contains(child.Id))
                {
                    child.ShowChildren = true;
                    ExpandNodes(child, hidden);
                }
            }
        }

        /// <summary>
        /// Every descendant's IsChecked is overwritten; only checked ones are pushed into the
        /// selection via OnCheckedNodesChanged.
        /// </summary>
        private void CheckNodes(OrgStructureNodeViewModelBase parent, List<int> idsToCheck)
        {
            if (parent.Children == null)
                return;

            foreach (var child in parent.Children.OfType<OrgStructureNodeViewModelBase>())
            {
                child.IsChecked = idsToCheck.Contains(child.Id);

                if (child.IsChecked)
                {
                    OnCheckedNodesChanged(this, new TreeNodeEventArgs(child));

                    // Expanding the ancestors keeps each checked node visible.
                    ExpandParents(child.Parent);
                }

                CheckNodes(child, idsToCheck);
            }
        }

        /// <summary>
        /// Walks up to the root, expanding each ancestor including the root.
        /// </summary>
        private void ExpandParents(OrgStructureNodeViewModelBase parent)
        {
            parent.ShowChildren = true;

            if (parent.Parent != null)
                ExpandParents(parent.Parent);
        }

        #endregion

        public string UniqueName
        {
            get { return "Organisation Structure View"; }
        }

        /// <summary>
        /// The default for a missing setting is an empty hidden list, which ExpandNodes treats as
        /// expand everything.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName["HiddenNodes"] = new List<int>();
        }

        /// <summary>
        /// Returns false for every stored value and version.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        public string Title { get => _title; set => _title = value; }
    }
}
