using System.Windows;
using System.Windows.Automation.Peers;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// Класс необходим для проведения тестирования т.к. нужно находить невидимые элементы
    /// </summary>
    public class AlwaysVisibleUiElementAutomationPeer:FrameworkElementAutomationPeer
    {
        public AlwaysVisibleUiElementAutomationPeer(FrameworkElement t) : base(t)
        {
        }

        /// <summary>
        /// Reports true whatever the owner's visibility, so even hidden elements stay in the
        /// automation control view.
        /// </summary>
        protected override bool IsControlElementCore()
        {
            return true;
        }
    }
}
