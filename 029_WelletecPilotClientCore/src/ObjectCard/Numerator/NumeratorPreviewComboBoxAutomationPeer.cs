/*
 * Automation peer that always reports its owner as a control element, so it appears in the control
 * view of the automation tree.
 */
using System.Windows;
using System.Windows.Automation.Peers;

namespace Welletec.Pilot.ClientCore.ObjectCard.Numerator
{
    public class NumeratorPreviewComboBoxAutomationPeer : FrameworkElementAutomationPeer
    {
        public NumeratorPreviewComboBoxAutomationPeer(FrameworkElement owner) : base(owner) { }

        protected override bool IsControlElementCore()
        {
            return true;
        }
    }
}
