/*
 * Represents one BimTreeView node to UI Automation as a data item supporting the SelectionItem
 * pattern. Select replaces the tree's whole selection with this node. AddToSelection and
 * RemoveFromSelection only flip the node's IsSelected, which the tree's SelectionManager picks up
 * through its property-change subscription.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Welletec.Pilot.BimViewer.Controls.BimTreeView
{
    internal class BimTreeViewItemAutomationPeer : ItemAutomationPeer, ISelectionItemProvider
    {
        private ISelectableTreeNode TreeNode => (ISelectableTreeNode)Item;

        public BimTreeViewItemAutomationPeer(object item, BimTreeViewAutomationPeer parent)
            : base(item, parent)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.DataItem;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            return patternInterface == PatternInterface.SelectionItem ? this : base.GetPattern(patternInterface);
        }

        protected override string GetClassNameCore()
        {
            return "ItemsControlItem";
        }

        public void Select()
        {
            var control = (BimTreeView)ItemsControlAutomationPeer.Owner;
            control.SelectionManager.SelectedItems = new[]
            {
                TreeNode
            };
        }

        public void AddToSelection()
        {
            TreeNode.IsSelected = true;
        }

        public void RemoveFromSelection()
        {
            TreeNode.IsSelected = false;
        }

        public bool IsSelected => TreeNode.IsSelected;

        /// <summary>
        /// Offscreen is computed from the node's index in Items and a uniform RealItemHeight,
        /// treating VerticalOffset and ViewportHeight as being in the same units. An item only
        /// partly visible counts as offscreen. Example: index 5 with height 20 spans 100 to 120;
        /// with offset 90 and viewport 40 the visible band is 90 to 130, so the item is onscreen.
        /// </summary>
        protected override bool IsOffscreenCore()
        {
            var control = (BimTreeView)ItemsControlAutomationPeer.Owner;
            var index = control.Items.IndexOf(TreeNode);                        
            // A node not found in the control's Items reports as offscreen.
            if (index == -1)
                return true;                        
            var offset = control.ScrollViewer.VerticalOffset;
            var scrollViewerBottom = offset + control.ScrollViewer.ViewportHeight;
            var itemTop = index * control.RealItemHeight;
            var itemBottom = itemTop + control.RealItemHeight;
            return !(itemTop >= offset && itemBottom <= scrollViewerBottom);
        }

        public IRawElementProviderSimple SelectionContainer => ProviderFromPeer(ItemsControlAutomationPeer);
    }
}
