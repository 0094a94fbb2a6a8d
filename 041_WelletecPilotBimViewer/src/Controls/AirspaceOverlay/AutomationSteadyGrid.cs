/*
 * Grid whose automation peer is an AlwaysVisibleUiElementAutomationPeer instead of the default
 * Grid peer.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Controls.AirspaceOverlay
{
    internal class AutomationSteadyGrid : Grid
    {
        protected override AutomationPeer OnCreateAutomationPeer() => new AlwaysVisibleUiElementAutomationPeer(this);
    }
}
