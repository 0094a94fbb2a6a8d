/*
 * Combo box that supplies its own automation peer so UI automation treats it as a control element.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard.Numerator
{
    internal class NumeratorPreviewComboBox : ComboBox
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new NumeratorPreviewComboBoxAutomationPeer(this);
        }
    }
}
