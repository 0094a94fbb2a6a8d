/*
 * Clicks a button from code through its UI Automation peer's invoke pattern, the same path an
 * automation client uses; a null button is ignored.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class ButtonClickHelper
    {
        public static void InvokeClick(this Button button)
        {
            if (button == null) return;

            var peer = new ButtonAutomationPeer(button);
            if (peer.GetPattern(PatternInterface.Invoke) is IInvokeProvider invokeProv) invokeProv.Invoke();
        }
    }
}
