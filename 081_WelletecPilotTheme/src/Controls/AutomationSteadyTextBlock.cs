/*
 * Makes a TextBlock count as a control element for UI Automation by giving it a peer whose
 * IsControlElementCore returns true.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    public class AutomationSteadyTextBlock : TextBlock
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AlwaysVisibleTextBlockAutomationPeer(this);
        }
    }

    public class AlwaysVisibleTextBlockAutomationPeer : TextBlockAutomationPeer
    {
        public AlwaysVisibleTextBlockAutomationPeer(TextBlock t) : base(t)
        {
        }

        /// <summary>
        /// Returning true whatever the base peer would decide keeps the text block in the control
        /// view of the automation tree.
        /// </summary>
        protected override bool IsControlElementCore()
        {
            return true;
        }
    }
}
