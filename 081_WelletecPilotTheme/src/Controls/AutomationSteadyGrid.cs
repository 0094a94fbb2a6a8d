using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// Этот класс нужен, чтобы можно было делать запросы по штату элемента,
    /// и !НЕ! получать exception-ы о том, что элемент не найден. Как известно, exception-ы
    /// -- это дорого, поэтоу, если вы решили работать с элементами через ui-automation,
    /// то сразу наследуйте его. =)
    /// 
    /// Больше подобных классов смотрите в классах AutomationSteady***
    /// </summary>
    public class AutomationSteadyGrid : Grid
    {
        /// <summary>
        /// Gives the grid its own peer that always counts as a control element, so automation
        /// queries still find it.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AlwaysVisibleUiElementAutomationPeer(this);
        }
    }

}
