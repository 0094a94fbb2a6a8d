/*
 * Border whose automation peer reports it as a control element even when it is invisible.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;


namespace Welletec.Pilot.Theme.Controls
{
    public class AutomationSteadyBorder : Border
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AlwaysVisibleUiElementAutomationPeer(this);
        }
    }
}
