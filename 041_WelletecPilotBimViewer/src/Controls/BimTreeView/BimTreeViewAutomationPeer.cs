/*
 * Exposes BimTreeView to UI Automation as a list that supports the Selection pattern, with
 * multiple selection and an empty selection allowed. Each item gets a
 * BimTreeViewItemAutomationPeer. The current selection is read from the tree's SelectionManager,
 * and every selected node is mapped to its item peer's provider.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Controls.BimTreeView
{
    internal class BimTreeViewAutomationPeer : ItemsControlAutomationPeer, ISelectionProvider
    {
        public BimTreeViewAutomationPeer(BimTreeView owner)
            : base(owner)
        {
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            return patternInterface == PatternInterface.Selection ? this : base.GetPattern(patternInterface);
        }

        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            return new BimTreeViewItemAutomationPeer(item, this);
        }

        protected override string GetClassNameCore()
        {
            return "ItemsControl";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.List;
        }

        public IRawElementProviderSimple[] GetSelection()
        {
            var control = (BimTreeView)Owner;
            var selection = new List<IRawElementProviderSimple>(control.SelectionManager.SelectedItems.Count);
            foreach (var root in control.SelectionManager.SelectedItems)
            {
                // FindOrCreateItemAutomationPeer reuses a peer for the node or creates one through
                // CreateItemAutomationPeer, which yields BimTreeViewItemAutomationPeer, so the
                // cast holds.
                var peer = (BimTreeViewItemAutomationPeer)FindOrCreateItemAutomationPeer(root);
                selection.Add(ProviderFromPeer(peer));
            }

            return selection.ToArray();
        }

        public bool CanSelectMultiple => true;

        public bool IsSelectionRequired => false;

        /// <summary>
        /// Raises a single invalidated event instead of per-item added or removed events, telling
        /// clients to re-read the whole selection.
        /// </summary>
        public void RaiseSelectionChanged()
        {
            RaiseAutomationEvent(AutomationEvents.SelectionPatternOnInvalidated);
        }
    }
}
