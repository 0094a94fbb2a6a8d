/*
 * List view that exposes its selected items as SelectedNodes and raises SelectedNodesChanged after
 * every selection change.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools.Behaviors;

namespace Welletec.Pilot.MyAdmin.Automation
{
    class AutomationScriptsListViewControl : GenericListView, IItemEditHostControl
    {
        public new IList SelectedNodes => base.SelectedItems;

        public event EventHandler<SelectedNodesChangedEventArgs> SelectedNodesChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // The args carry null rather than the changed items, so handlers must read
            // SelectedNodes themselves.
            SelectedNodesChanged?.Invoke(this, new SelectedNodesChangedEventArgs(null));
        }
    }
}
