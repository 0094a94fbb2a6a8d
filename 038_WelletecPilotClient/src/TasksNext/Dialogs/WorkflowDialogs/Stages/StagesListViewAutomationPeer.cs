/*
 * Builds the UI automation children of the stages list by walking its visual tree in place of the
 * base child list. This makes rows inside groups appear as one flat list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages
{
    public class StagesListViewAutomationPeer : ListViewAutomationPeer
    {
        public StagesListViewAutomationPeer(ListView owner) : base(owner)
        {

        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            try
            {
                // Any exception from the walk makes this return null, so automation then sees no
                // children.
                return GetChildPeers(Owner);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Recurses into every visual child. A peer is made only for a GroupItem or a direct child
        /// of one, and GroupItem peers themselves are dropped. As a result, group containers vanish
        /// while their contents are kept in visual order.
        /// </summary>
        private List<AutomationPeer> GetChildPeers(UIElement element)
        {
            var children = new List<AutomationPeer>();

            for (int i = 0, count = VisualTreeHelper.GetChildrenCount(element); i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as UIElement;
                if (child == null) continue;

                AutomationPeer childPeer = null;
                if (child is GroupItem || element is GroupItem)
                {
                    childPeer = UIElementAutomationPeer.CreatePeerForElement(child);
                }
                if (childPeer != null && !(childPeer is GroupItemAutomationPeer))
                {
                    children.Add(childPeer);
                }
                children.AddRange(GetChildPeers(child));
            }

            return children;
        }   
    }
}
